/*
 * Reads a JSON config text from the streaming assets folder and copies its keys into public string
 * fields on a lazily created shared instance. The editor method reads the file synchronously. The
 * coroutine fetches the text through WWW when the path looks like a URL, and reads it from disk
 * otherwise. Both routes then hand the text to LoadAttribute. A missing file leaves the text empty
 * before parsing.
 */
using System;
using System.IO;
using System.Collections;

using UnityEngine;
using SimpleJSON;

namespace VELNOTIX
{
    public class ConfigManager : SESingleton<ConfigManager>
    {
        private string filePath;
        public string srvUrl = "";
		public string platform = "";
		public string scriptVersion = "";
		public string resUrl = "";
		public string resUrlStandby = "";
		public string updateUrl = "";
		public string forumAddress = "";

		public string assetsVersion = "";
		public string bundleVersion = "";


		public void LoadConfigFileInEditor(string fileName = "Config.txt")
		{
			filePath = Path.Combine(Application.streamingAssetsPath, fileName);
			string result = String.Empty;
			if (File.Exists(filePath)) 
			{
				result = File.ReadAllText(this.filePath);
			}
			LoadAttribute(result);
		}

		public IEnumerator LoadConfigFile(string fileName, Action<bool> callBack)
		{
			filePath = Path.Combine(Application.streamingAssetsPath, fileName);
			string result = "";

			// A path containing a scheme separator is treated as a URL. Yielding the WWW request
			// suspends the coroutine until the download finishes.
			if (filePath.Contains("://"))
			{
				WWW www = new WWW(filePath);
				yield return www;
				result = www.text;
			}
			else if (File.Exists(this.filePath)) 
			{
				result = File.ReadAllText(filePath);
			}
			else 
			{
				result = "";
			}

			LoadAttribute(result);
			if (callBack != null)
			{
				// The callback is invoked with true whenever loading finishes, including when no
				// file existed and empty text was parsed.
				callBack(true);
			}
		}
		
		private void LoadAttribute(string result)
		{
			JSONNode json = JSON.Parse(result);

			srvUrl 				= json ["Url"];

			resUrl 				= json ["ResUrl"];
			resUrlStandby 		= json ["ResUrlStandby"];

			platform 			= json ["Platform"];
			scriptVersion 		= json ["ScriptVersion"];

			bundleVersion 		= json ["Version"];

			forumAddress 		= json ["ForumAddress"];

			updateUrl 			= json ["UpdateUrl"];
        }
        
		String GetJsonString(JSONNode json, string key)
		{
			// Returns the key's string when the lookup gives a non-null value, and "" otherwise.
			string tmp = json [key];
            if (tmp != null) 
			{
				return tmp;
			}
			return "";
        }

        public int ScriptVersionNum
        {
            get
            {
                int vn;
                // TryParse leaves vn at 0 on failure, so "12a", "" or null all give 0, while "42"
                // gives 42.
                int.TryParse(scriptVersion, out vn);
                return vn;
            }
        }

		public int AssetsVersionNum
        {
            get
            {
                int vn;
                int.TryParse(assetsVersion, out vn);
                return vn;
            }
        }
    }

}
