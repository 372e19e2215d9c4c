namespace VELNOTIX
{
    /// <summary>
    /// The server-info web service at the URL it is given.
    /// </summary>
    public class WSServerInfoImpl : WSHandler
    {
        public WSServerInfoImpl(string url) : base(url)
        {
        }
    }
}
