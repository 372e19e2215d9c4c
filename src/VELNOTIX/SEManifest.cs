/*
 * Parses a text list of resources into a map keyed by URL. Each record is one line of four
 * tab-separated fields: name, URL, MD5 and size. LoadFromFile clears the map when reading fails or
 * any line is malformed, and GetResInfoAndRemove takes entries out one at a time.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
namespace VELNOTIX
{
    public class ResInfo
    {
        public string Name;
        public string URL;
        public string MD5;
        public int Size;
        //local  or remote version
        public bool LoadFromStr(string data)
        {
            // Exactly four fields are required; with any other count the method returns false and
            // leaves the fields unset. The size must parse as an int, or int.Parse throws.
            string[] datas = data.Split(new char[] { '\t' });
            if (datas.Length != 4)
            {
                return false;
            }
            Name = datas[0];
            URL = datas[1];
            MD5 = datas[2];
            Size = int.Parse(datas[3]);
            return true;
        }
    }
    //assetbundle 列表
    public class SEManifest
    {
        public Dictionary<string, ResInfo> resMap = new Dictionary<string, ResInfo>();
        public Dictionary<string, ResInfo> GetMap()
        {
            return resMap;
        }
        public bool LoadFromBytes(byte[] data)
        {
            if (data == null)
            {
                return false;
            }
            bool bLoadSuccess = true;
            string str = Encoding.UTF8.GetString(data);
            // Line breaks are "\r\n": "a\tb\tc\t1\r\n" becomes "a\tb\tc\t1\r", which splits into
            // the record and a trailing empty piece that the loop skips.
            str = str.Replace("\n", string.Empty);
            string[] reses = str.Split(new char[] { '\r' });
            for (int i = 0; i < reses.Length;i++)
            {
                if (reses [i] == string.Empty) {
                    continue;
                }
                ResInfo info = new ResInfo();
                bLoadSuccess &= info.LoadFromStr(reses[i]);
                // Add throws on a repeated URL; LoadFromFile catches this, clears the map and
                // returns false.
                resMap.Add(info.URL, info);
            }        
            return bLoadSuccess;
           
        }
        public bool LoadFromFile(string path)
        {
            try
            {
                byte[] datas = File.ReadAllBytes(path);
                bool result = LoadFromBytes(datas);
                if (!result)
                {
                    // Clearing on failure leaves no partly filled map behind.
                    resMap.Clear();
                }
                return result;
            }
            catch
            {
                resMap.Clear();
                return false;
            }
        }
        //删除已经干掉的资源，或者已经下好的资源
        public ResInfo GetResInfoAndRemove(string fullName)
        {
            // Returns null for an unknown name, and a second call for the same name also returns
            // null.
            if (resMap.ContainsKey(fullName))
            {
                ResInfo res = resMap[fullName];
                resMap.Remove(fullName);
                return res;
            }
            return null;
        }
    }
}
