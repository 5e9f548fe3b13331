// Stand-in for the Unity engine: the transfer behind WWW and UnityWebRequest (a real HTTP request on a background task, or a local file read).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// One download: http(s) through HttpClient on a background task; file:// URLs and bare local
    /// paths read from disk. Results are published under a lock and then the AsyncOperation is
    /// completed, so a frame that sees it done sees the results.
    /// </summary>
    internal sealed class WebTransfer
    {
        private static readonly HttpClient s_client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }, false)
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        private readonly object m_lock = new object();
        private readonly AsyncOperation m_operation;
        private bool m_done;
        private bool m_transportError;
        private string m_error;
        private long m_responseCode;
        private byte[] m_data = new byte[0];

        public WebTransfer(AsyncOperation operation)
        {
            m_operation = operation ?? new AsyncOperation();
        }

        public AsyncOperation operation { get { return m_operation; } }

        public bool isDone { get { lock (m_lock) { return m_done; } } }

        /// <summary>
        /// True for a failure to connect or read (not for an HTTP error status).
        /// </summary>
        public bool transportError { get { lock (m_lock) { return m_transportError; } } }

        public string error { get { lock (m_lock) { return m_error; } } }

        public byte[] data { get { lock (m_lock) { return m_data; } } }

        public long responseCode { get { lock (m_lock) { return m_responseCode; } } }

        public bool succeeded
        {
            get { lock (m_lock) { return m_done && !m_transportError && m_responseCode >= 200 && m_responseCode < 300; } }
        }

        public void Start(string method, string url, byte[] body, Dictionary<string, string> headers, int timeoutSeconds)
        {
            if (string.IsNullOrEmpty(url))
            {
                Finish(true, "<url> malformed", 0, null);
                return;
            }
            Uri uri;
            bool isHttp = Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
            if (!isHttp)
            {
                // A local read or a malformed URL finishes inside Start, so the operation is
                // already done on return; a Unity request only completes on a later frame.
                ReadLocal(url, uri);
                return;
            }
            Task.Run(() => SendAsync(method, uri, body, headers, timeoutSeconds));
        }

        private void ReadLocal(string url, Uri uri)
        {
            string path = uri != null && uri.IsFile ? uri.LocalPath : url;
            try
            {
                if (!File.Exists(path))
                {
                    Finish(true, "Couldn't open file " + path, 0, null);
                    return;
                }
                Finish(false, null, 200, File.ReadAllBytes(path));
            }
            catch (Exception e)
            {
                Finish(true, e.Message, 0, null);
            }
        }

        private async Task SendAsync(string method, Uri uri, byte[] body, Dictionary<string, string> headers, int timeoutSeconds)
        {
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), uri))
                using (CancellationTokenSource cancel = timeoutSeconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)) : new CancellationTokenSource())
                {
                    string contentType = null;
                    if (headers != null)
                    {
                        foreach (KeyValuePair<string, string> header in headers)
                        {
                            if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                            {
                                contentType = header.Value;
                            }
                            else
                            {
                                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                            }
                        }
                    }
                    if (body != null)
                    {
                        request.Content = new ByteArrayContent(body);
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
                    }
                    using (HttpResponseMessage response = await s_client.SendAsync(request, cancel.Token).ConfigureAwait(false))
                    {
                        byte[] data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        int code = (int)response.StatusCode;
                        string error = response.IsSuccessStatusCode ? null : code + " " + response.ReasonPhrase;
                        Finish(false, error, code, data);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Finish(true, "Request timeout", 0, null);
            }
            catch (Exception e)
            {
                Finish(true, "Cannot connect to destination host: " + e.Message, 0, null);
            }
        }

        private void Finish(bool transportError, string error, long responseCode, byte[] data)
        {
            lock (m_lock)
            {
                m_transportError = transportError;
                m_error = error;
                m_responseCode = responseCode;
                m_data = data ?? new byte[0];
                m_done = true;
            }
            m_operation.Complete();
        }
    }
}
