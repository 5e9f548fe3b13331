/*
 * Sends one HTTP request asynchronously and turns its UTF-8 reply into an S by JSON parsing.
 * Callers set Method, Url and optionally Parameters, UrlEncoded, Headers, ContentType and Body,
 * then call Send. DoSend builds the query string and the request; GET and DELETE go straight to
 * OnResponseStream, while other methods first pass through OnRequestStream to write the body. A
 * thread-pool wait watches each asynchronous step and aborts the request after the configured
 * timeout. The outcome is the inherited Value on success or FailedValue on error; m_json holds the
 * raw reply only while it is parsed or logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;

namespace Rendavio.Online
{
    /// <summary>
    /// S is the type the JSON reply is parsed into.
    /// </summary>
    public class HttpRequestResult<S> : AsyncValue<S>
    {
        /// <summary>
        /// Each construction replaces the process-wide ServicePointManager validation callback with
        /// this instance's method, which then applies to every later HTTPS request in the process.
        /// Headers and Body start empty so DoSend can iterate and encode them without null checks.
        /// </summary>
        public HttpRequestResult()
        {
            ServicePointManager.ServerCertificateValidationCallback = MyRemoteCertificateValidationCallback;

            Headers = new List<string>();
            Body = string.Empty;
        }

        /// <summary>
        /// Rejects at once on a host-name mismatch or a missing certificate. With no policy errors
        /// it returns true without looking at the chain. With other errors it rebuilds the chain
        /// once per status entry and fails if any rebuild fails.
        /// </summary>
        public bool MyRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            bool isOk = true;
            if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != SslPolicyErrors.None)
            {
                return false;
            }
            // If there are errors in the certificate chain, look at each error to determine the cause.
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                for (int i = 0; i < chain.ChainStatus.Length; i++)
                {
                    // Skips entries whose status is unknown revocation. For every other entry it
                    // rebuilds the chain with online revocation checks over the whole chain, a
                    // one-minute fetch timeout, and unknown-revocation results ignored.
                    if (chain.ChainStatus[i].Status != X509ChainStatusFlags.RevocationStatusUnknown)
                    {
                        chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                        chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                        chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                        chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreEndRevocationUnknown
                            | X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown
                            | X509VerificationFlags.IgnoreRootRevocationUnknown
                            | X509VerificationFlags.IgnoreCtlSignerRevocationUnknown;
                        bool chainIsValid = chain.Build((X509Certificate2)certificate);
                        if (!chainIsValid)
                        {
                            // A failed build marks the result false, but the loop still runs over
                            // the remaining entries.
                            isOk = false;
                        }
                    }
                }
            }

            return isOk;
        }

        private void OnRequestStream(IAsyncResult result)
        {
            // The state is the object[] packed by DoSend: the request first, then the UTF-8 body
            // bytes.
            HttpWebRequest request = ((object[])result.AsyncState)[0] as HttpWebRequest;
            byte[] body = ((object[])result.AsyncState)[1] as byte[];

            try
            {
                using (Stream stream = request.EndGetRequestStream(result))
                {
                    stream.Write(body, 0, body.Length);
                    stream.Close();
                }
                // The response step gets its own state array and its own timeout watch, because
                // the watch registered in DoSend covered only the request-stream step.
                IAsyncResult responseResult = request.BeginGetResponse(OnResponseStream, new object[] { request });
                ThreadPool.RegisterWaitForSingleObject(responseResult.AsyncWaitHandle, HttpRequestResult<S>.TimeoutCallback, request, OnlineConfiguration.RequestTimout, true);
            }
            catch (WebException e)
            {
                // This also catches aborts from TimeoutCallback, which surface as a WebException.
                // Code -1 and the status name go into the error.
                FailedValue = new HttpError(-1, "WebExceptionStatus::" + Convert.ToString(e.Status), e.Message);
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        /// <summary>
        /// Raw reply text, shared by OnResponseStream, GetContent and HandleException. It holds the
        /// reply only until OnResponseStream ends.
        /// </summary>
        private string m_json;
        private void OnResponseStream(IAsyncResult result)
        {
            HttpWebRequest request = ((object[])result.AsyncState)[0] as HttpWebRequest;
            try
            {
                using (WebResponse response = request.EndGetResponse(result))
                {
                    if (result.IsCompleted)
                    {
                        using (Stream stream = response.GetResponseStream())
                        using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                        {
                            // Reads the reply as UTF-8.
                            m_json = reader.ReadToEnd();
                            // Parse failures are rethrown so the outer generic catch passes them
                            // to HandleException while m_json still holds the reply text for the
                            // log.
                            try {
                                S json = GetContent<S>();
                                Value = json;
                            }
                            catch (SystemException)
                            {
                                throw;
                            }
                        }
                    }
                }
            }
            catch (WebException e)
            {
                Console.WriteLine("\nMessage:{0}", e.Message);
                Console.WriteLine("\nStatus:{0}", e.Status);
                FailedValue = new HttpError(-1, "WebExceptionStatus::" + Convert.ToString(e.Status), e.Message);
            }
            catch (Exception e)
            {
                HandleException(e);
            }

            // Reached on success and after either catch. Once this callback ends, GetContent sees
            // an empty string, so consumers must use the parsed Value.
            m_json = string.Empty;
        }
        /// <summary>
        /// Builds a multi-line trace of the method, the URL, each query parameter, each UrlEncoded
        /// pair, the reply text and the exception. It logs the trace and assigns the string itself
        /// as FailedValue.
        /// </summary>
        private void HandleException(Exception err)
        {
            string errorTrace = "Unhandled exception for " + Method + " " + Url + "\n";

            if (Parameters != null)
            {
                foreach (KeyValuePair<string, string> entry in Parameters)
                {
                    errorTrace += entry.Key + " " + entry.Value + "\n";
                }
            }

            if (UrlEncoded != null)
            {
                string[] parameters = Regex.Split(UrlEncoded, "&");
                foreach (string parameter in parameters)
                {
                    // Every '=' in a pair becomes a space: UrlEncoded "a=1&b=2" adds the lines "a
                    // 1" and "b 2".
                    errorTrace += parameter.Replace('=', ' ') + '\n';
                }
            }
            
            errorTrace += " Then Delegate or parsing of result failed:";

            if (m_json != null)
            {
                errorTrace += m_json;
            }

            errorTrace += "\n";
            errorTrace += err.ToString();

            Logger.LogError("[OnlineServices/HttpRequestResult][" + Id + "]" + errorTrace);
            FailedValue = errorTrace;
        }

        /// <summary>
        /// Only exceptions thrown while building and starting the request reach this catch; the
        /// callbacks handle failures in later steps themselves.
        /// </summary>
        public void Send()
        {
            try
            {
                DoSend();
            }
            catch (Exception err)
            {
                HandleException(err);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when a registered handle is signalled or times out. Only
        /// the timeout case aborts, and the abort makes the pending End call in the callback throw
        /// a WebException.
        /// </summary>
        private static void TimeoutCallback(object state, bool timedOut)
        {
            if (timedOut)
            {
                HttpWebRequest request = state as HttpWebRequest;
                if (request != null)
                {
                    request.Abort();
                }
            }
        }

        private void DoSend()
        {
            string url = Url;
            string method = Method;

            // Adds a query string only if Parameters has entries or UrlEncoded is non-empty.
            // Escaped Parameters come first, then UrlEncoded verbatim: Url "U", Parameters {a:
            // "1"} and UrlEncoded "b=2" give "U?a=1&b=2".
            if ((Parameters != null && Parameters.Count > 0) || (UrlEncoded != null && UrlEncoded != string.Empty))
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(Url);
                // The '?' is appended unconditionally, so Url must not already carry a query
                // string.
                builder.Append("?");

                bool first = true;
                if (Parameters != null)
                {
                    foreach (KeyValuePair<string, string> entry in Parameters)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            builder.Append("&");
                        }

                        builder.Append(WWW.EscapeURL(entry.Key)).Append("=").Append(WWW.EscapeURL(entry.Value));
                    }
                }
                if (UrlEncoded != null && UrlEncoded != string.Empty)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        builder.Append("&");
                    }
                    builder.Append(UrlEncoded);

                }
                url = builder.ToString();
            }

            string proxyName = OnlineConfiguration.ProxyName;
            // URLs containing the backend domains checked here skip the configured proxy. The test
            // is a substring match on the full URL, query included.
            if (url.Contains("services.gamebackend.example") || url.Contains(".gamebackend.example"))
            {
                proxyName = string.Empty;
            }

            // JSON is the default content type, including for form bodies built by
            // BodyUrlEncodedParameters, unless ContentType is set.
            string t = (ContentType == null) ? "application/json" : ContentType;

            WebRequest request = WebRequest.Create(url);
            foreach (var h in Headers)
            {
                // WebHeaderCollection.Add(string) expects each entry in "Name: value" form.
                request.Headers.Add(h);
            }
            request.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
            request.Method = Method;
            request.ContentType = t;
            request.UseDefaultCredentials = true;
            // The body is encoded for every method but written only on the request-stream path;
            // GET and DELETE send no body.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(Body);

            // An empty proxy name leaves the request's default proxy setting in place.
            if (proxyName != string.Empty)
            {
                WebProxy myProxy = new WebProxy(proxyName);
                request.Proxy = myProxy;
            }

            IAsyncResult asyncResult;
            // The comparison is exact and case-sensitive: only "GET" and "DELETE" skip the
            // request-stream step.
            if (method == "GET" || method =="DELETE")
            {
                asyncResult = request.BeginGetResponse(OnResponseStream, new object[] { request });
            }
            else
            {
                asyncResult = request.BeginGetRequestStream(OnRequestStream, new object[] { request, bytes });
            }
            // The int overload of RegisterWaitForSingleObject reads this value as milliseconds.
            // executeOnlyOnce is true, so each watch fires at most once.
            int requestTimeout = OnlineConfiguration.RequestTimout;
            // The wait handle belongs to the first async step. For body-carrying methods,
            // OnRequestStream registers a second watch for the response.
            ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, HttpRequestResult<S>.TimeoutCallback, request, requestTimeout, true);
        }

        /// <summary>
        /// Parses whatever m_json currently holds. The result is meaningful only while
        /// OnResponseStream runs, since the text is cleared afterwards.
        /// </summary>
        public T GetContent<T>()
        {
            return JsonHelper.FromJson<T>(m_json);
        }

        /// <summary>
        /// Returns the raw reply string, typed as object, with the same timing limit as the generic
        /// overload.
        /// </summary>
        public object GetContent()
        {
            return m_json;
        }

        public string Method
        {
            get;
            set;
        }

        public string Url
        {
            get;
            set;
        }

        public string Body
        {
            get;
            set;
        }

        /// <summary>
        /// Set-only: encodes the pairs into Body as key=value joined by '&amp;', and a null or
        /// empty dictionary leaves Body unchanged. The value for the key "receipt" is appended
        /// unescaped, so {a: "1", receipt: "r"} gives "a=1&amp;receipt=r" with only "1" escaped.
        /// </summary>
        public Dictionary<string, string> BodyUrlEncodedParameters
        {
            set
            {
                if (value != null && value.Count > 0)
                {
                    StringBuilder builder = new StringBuilder();
                    bool first = true;
                    if (value != null)
                    {
                        foreach (KeyValuePair<string, string> entry in value)
                        {
                            if (first)
                            {
                                first = false;
                            }
                            else
                            {
                                builder.Append("&");
                            }
                            if (entry.Key == "receipt")
                            {
                                builder.Append(WWW.EscapeURL(entry.Key)).Append("=").Append(entry.Value);
                            }
                            else
                            {
                                builder.Append(WWW.EscapeURL(entry.Key)).Append("=").Append(WWW.EscapeURL(entry.Value));
                            }
                        }
                    }

                    Body = builder.ToString();
                }
            }
        }
        /// <summary>
        /// Pre-encoded query fragment appended to the URL as is. HandleException also splits it on
        /// '&amp;' for the log.
        /// </summary>
        public string UrlEncoded
        {
            get;
            set;
        }
        public string ContentType
        {
            get;
            set;
        }
        /// <summary>
        /// Extra request headers as "Name: value" strings, added in list order.
        /// </summary>
        public List<string> Headers
        {
            get;
            set;
        }
        public Dictionary<string, string> Parameters
        {
            get;
            set;
        }
    }
}
