// Stand-in for the Unity engine: UnityEngine.Networking.UnityWebRequest (5.4 API: Send, isError) and its download handlers, over real HTTP.
namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        private AssetBundle m_bundle;

        /// <summary>
        /// The downloaded bundle (see AssetBundle), or null unless the download succeeded.
        /// </summary>
        public static AssetBundle GetContent(UnityWebRequest www)
        {
            DownloadHandlerAssetBundle handler = www != null ? www.downloadHandler as DownloadHandlerAssetBundle : null;
            if (handler == null || !www.m_transfer.succeeded)
            {
                return null;
            }
            if (ReferenceEquals(handler.m_bundle, null))
            {
                handler.m_bundle = AssetBundle.FromBytes(System.IO.Path.GetFileName(www.url), www.m_transfer.data);
            }
            return handler.m_bundle;
        }
    }

    /// <summary>
    /// A request sent by Send(): its AsyncOperation completes when the HTTP exchange ends. isError
    /// means the exchange failed (no connection, timeout); an HTTP error status does not set it, as in
    /// the 5.4 API.
    /// </summary>
    public class UnityWebRequest
    {
        internal readonly WebTransfer m_transfer;
        private readonly string m_method;
        private readonly string m_url;
        private DownloadHandler m_downloadHandler;
        private bool m_sent;

        private UnityWebRequest(string url, string method, DownloadHandler handler)
        {
            m_url = url;
            m_method = method;
            m_transfer = new WebTransfer(new AsyncOperation());
            downloadHandler = handler;
        }

        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerAssetBundle());
        }

        public string url { get { return m_url; } }

        /// <summary>
        /// Seconds before the request is dropped; 0 waits for ever.
        /// </summary>
        public int timeout { get; set; }

        public DownloadHandler downloadHandler
        {
            get { return m_downloadHandler; }
            set { m_downloadHandler = value; }
        }

        public AsyncOperation Send()
        {
            if (!m_sent)
            {
                m_sent = true;
                m_transfer.Start(m_method, m_url, null, null, timeout);
            }
            return m_transfer.operation;
        }

        public bool isError { get { return m_transfer.isDone && m_transfer.transportError; } }

        public string error { get { return isError ? m_transfer.error : null; } }

        /// <summary>
        /// The HTTP status of the answer; 0 until one is received.
        /// </summary>
        public long responseCode { get { return m_transfer.responseCode; } }
    }
}
