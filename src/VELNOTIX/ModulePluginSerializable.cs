/*
 * Converts a list of ModulePluginInfo to UTF-8 JSON bytes and back. The bytes hold an object whose
 * "m_lstPluginInfo" field is an array built from each item's ToJSON output, read back through
 * FromJSON.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using SimpleJSON;

namespace VELNOTIX
{
    public class ModulePluginSerializable : Serializable
    {        
        public System.Collections.Generic.List<ModulePluginInfo> m_lstPluginInfo = new System.Collections.Generic.List<ModulePluginInfo>();

        /// <summary>
        /// Appends, so calling it twice keeps both lists.
        /// </summary>
        public void InitData(System.Collections.Generic.List<ModulePluginInfo> lstPluginInfo)
        {
            m_lstPluginInfo.AddRange(lstPluginInfo);
        }
        public byte[] Serialize()
        {
            var jsonObject = new JSONObject();
            var jsonArray = new JSONArray();
            foreach (var item in m_lstPluginInfo)
            {
                jsonArray.Add(item.ToJSON());
            }

            jsonObject["m_lstPluginInfo"] = jsonArray;
            return System.Text.Encoding.UTF8.GetBytes(jsonObject.ToString());

        }
        /// <summary>
        /// Parsed items are appended after any entries already in m_lstPluginInfo rather than
        /// replacing them.
        /// </summary>
        public void Deserialize(byte[] serialized)
        {
            string p = System.Text.Encoding.UTF8.GetString(serialized);
            var jsonObject = JSON.Parse(p).AsObject;
            var jsonArray = jsonObject["m_lstPluginInfo"].AsArray;
            Debug.Log("ModulePluginSerializable.Deserialize: " + jsonArray.ToString());
            foreach (var pair in jsonArray)
            {
                var item = (JSONNode)pair;
                var pluginInfo = new ModulePluginInfo();
                pluginInfo.FromJSON(item.AsObject);
                m_lstPluginInfo.Add(pluginInfo);
            }
        }
    }
}
