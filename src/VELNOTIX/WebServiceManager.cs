/*
 * Singleton that holds one server-info object, built in Awake from the configured server URL and
 * exposed through a read-only property.
 */
using UnityEngine;

namespace VELNOTIX
{
    public class WebServiceManager : VelnoTixSingleton<WebServiceManager>
    {
        private WSServerInfoImpl m_serverInfoImpl;
        public WSServerInfoImpl ServerInfoImpl
        {
            get
            {
                return m_serverInfoImpl;
            }
        }

        void Awake()
        {
            // ServerInfoImpl stays null until Unity calls Awake, so any read before that returns
            // null.
            m_serverInfoImpl = new WSServerInfoImpl(ConfigManager.Ins.srvUrl);
        }
    }
}
