// Stand-in for the Unity engine: UnityEngine.Networking.UnityWebRequest (5.4 API: Send, isError) and its download handlers, over real HTTP.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal UnityWebRequest m_request;

        public byte[] data
        {
            get { return m_request != null && m_request.isDone ? m_request.m_transfer.data : null; }
        }

        public string text
        {
            get
            {
                byte[] bytes = data;
                return bytes != null ? Encoding.UTF8.GetString(bytes) : null;
            }
        }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        private AssetBundle m_bundle;

        /// <summary>The downloaded bundle (see AssetBundle), or null unless the download succeeded.</summary>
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
    /// means the exchange failed (no connection, timeout); an HTTP error status only shows in
    /// responseCode, as in the 5.4 API.
    /// </summary>
    public class UnityWebRequest
    {
        internal readonly WebTransfer m_transfer;
        private readonly string m_method;
        private readonly string m_url;
        private readonly Dictionary<string, string> m_headers = new Dictionary<string, string>();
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

        /// <summary>Seconds before the request is dropped; 0 waits for ever.</summary>
        public int timeout { get; set; }

        public DownloadHandler downloadHandler
        {
            get { return m_downloadHandler; }
            set
            {
                m_downloadHandler = value;
                if (value != null)
                {
                    value.m_request = this;
                }
            }
        }

        public void SetRequestHeader(string name, string value)
        {
            m_headers[name] = value;
        }

        public AsyncOperation Send()
        {
            if (!m_sent)
            {
                m_sent = true;
                m_transfer.Start(m_method, m_url, null, m_headers, timeout);
            }
            return m_transfer.operation;
        }

        public bool isDone { get { return m_transfer.isDone; } }

        public bool isError { get { return m_transfer.isDone && m_transfer.transportError; } }

        public string error { get { return isError ? m_transfer.error : null; } }

        public long responseCode { get { return m_transfer.isDone ? m_transfer.responseCode : -1; } }
    }
}
