// Stand-in for the Unity engine: WWW, the old download class (real HTTP, or a local file), yielded on until done.
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace UnityEngine
{
    /// <summary>
    /// Starts its download when made: GET, or POST when given data. `yield return www` waits until it
    /// is done. error is null on success, else a transport error or the HTTP status ("404 Not Found").
    /// </summary>
    public sealed class WWW : CustomYieldInstruction
    {
        private readonly WebTransfer m_transfer;
        private readonly string m_url;
        private AssetBundle m_assetBundle;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_url = url;
            m_transfer = new WebTransfer(null);
            m_transfer.Start(postData != null ? "POST" : "GET", url, postData, headers, 0);
        }

        public override bool keepWaiting { get { return !m_transfer.isDone; } }

        public string error { get { return m_transfer.isDone ? m_transfer.error : null; } }

        /// <summary>
        /// The downloaded bundle (see AssetBundle), or null while loading or after a failure.
        /// </summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (!m_transfer.succeeded)
                {
                    return null;
                }
                if (ReferenceEquals(m_assetBundle, null))
                {
                    m_assetBundle = AssetBundle.FromBytes(System.IO.Path.GetFileName(m_url), m_transfer.data);
                }
                return m_assetBundle;
            }
        }

        public static string EscapeURL(string s)
        {
            return EscapeURL(s, Encoding.UTF8);
        }

        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null)
            {
                return null;
            }
            return HttpUtility.UrlEncode(s, e ?? Encoding.UTF8);
        }
    }
}
