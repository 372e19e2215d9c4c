/*
 * Converts one plugin's name and version to and from a JSON object keyed by the field names, so
 * FromJSON reads back what ToJSON wrote.
 */
using SimpleJSON;

namespace VELNOTIX
{
    /// <summary>
    /// One plugin's name and version, written under the field names.
    /// </summary>
    public class ModulePluginInfo
    {
        public string m_strName;
        public string m_strVersion;

        public JSONNode ToJSON()
        {
            var jsonObject = new JSONObject();
            jsonObject["m_strName"] = m_strName;
            jsonObject["m_strVersion"] = m_strVersion;
            return jsonObject;
        }

        public void FromJSON(JSONObject jsonObject)
        {
            // A missing key or a JSON null leaves the field null.
            m_strName = jsonObject["m_strName"];
            m_strVersion = jsonObject["m_strVersion"];
        }
    }
}
