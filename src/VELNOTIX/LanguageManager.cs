using System.IO;
using UnityEngine;
using SimpleJSON;

namespace VELNOTIX
{
    /// <summary>
    /// Texts by key, read on Awake from StreamingAssets/Language.txt, a JSON object of key to text.
    /// </summary>
    public class LanguageManager : VelnoTixSingleton<LanguageManager>
    {
        private JSONNode m_texts;

        void Awake()
        {
            string filePath = Path.Combine(Application.streamingAssetsPath, "Language.txt");
            m_texts = JSON.Parse(File.Exists(filePath) ? File.ReadAllText(filePath) : string.Empty);
        }

        /// <summary>
        /// The text formatted with args, or the key itself where the table lacks it.
        /// </summary>
        public string GetString(string key, params object[] args)
        {
            string text = m_texts[key];
            if (text == null)
            {
                return key;
            }
            return string.Format(text, args);
        }
    }
}
