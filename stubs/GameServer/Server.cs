// Stand-in for the game's servers (Houston, RendezVous, UbiServices REST): the web host, routing and shared helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace GameServer
{
    /// <summary>
    /// One answer: an HTTP status and a JSON body, or the bytes of a file. Empty marks a
    /// long-poll read that found nothing new yet.
    /// </summary>
    public class Reply
    {
        public int Status;
        public JsonNode Body;
        public byte[] Data;
        public bool Empty;

        public Reply(int status, JsonNode body)
        {
            Status = status;
            Body = body;
        }
    }

    /// <summary>
    /// One request as the handlers see it: method, path segments, query, headers and body text.
    /// </summary>
    public class Call
    {
        public string Method;
        public string[] Path;
        public Dictionary<string, string> Query = new Dictionary<string, string>();
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Body = string.Empty;

        public string Q(string name)
        {
            string value;
            return Query.TryGetValue(name, out value) ? value : null;
        }

        public string Seg(int index) => index < Path.Length ? Path[index] : null;

        public JsonObject BodyObject() => Server.ParseObject(Body);
    }

    /// <summary>
    /// The three servers on one loopback port. Houston answers its configuration at "/" and
    /// points every other Houston URL at "/houston/..."; UbiServices REST answers
    /// "/v1|v2/profiles/sessions"; RendezVous answers its "/public/..." paths as the client
    /// writes them, and the same under a sandbox's "/v1/spaces/.../sandboxes/..."; the DLC
    /// packages' files are served under "/dlc/...". All state is in memory and shared by every
    /// call, under one lock.
    /// </summary>
    public partial class Server
    {
        private readonly object m_lock = new object();
        private WebApplication m_app;
        private CancellationTokenSource m_stopping;

        /// <summary>
        /// The server's own address, e.g. "http://127.0.0.1:9115" (no trailing slash).
        /// </summary>
        public string BaseUrl { get; private set; }

        public int Port { get; private set; }

        public Server()
        {
            Reset();
        }

        /// <summary>
        /// Listens on 127.0.0.1 at the port; 0 picks a free port (read it back from Port or
        /// BaseUrl). The DLC packages are read from dlcFolder when given (see LoadDlc).
        /// </summary>
        public void Start(int port, string dlcFolder = null)
        {
            if (dlcFolder != null)
                LoadDlc(dlcFolder);
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = new string[0] });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port));
            m_app = builder.Build();
            m_app.Run(Handle);
            m_stopping = new CancellationTokenSource();
            m_app.StartAsync().GetAwaiter().GetResult();
            BaseUrl = m_app.Urls.First().TrimEnd('/');
            Port = new Uri(BaseUrl).Port;
        }

        public void Stop()
        {
            if (m_app == null)
                return;
            // Pending long polls end at once instead of holding the shutdown.
            m_stopping.Cancel();
            m_app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)m_app).Dispose();
            m_app = null;
        }

        public void WaitForShutdown()
        {
            m_app.WaitForShutdownAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Forgets every player, guild, session, message and content.
        /// </summary>
        public void Reset()
        {
            lock (m_lock)
            {
                ResetHouston();
                ResetRendezVous();
            }
        }

        private async Task Handle(HttpContext context)
        {
            var call = new Call();
            call.Method = context.Request.Method.ToUpperInvariant();
            call.Path = context.Request.Path.Value.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            foreach (var pair in context.Request.Query)
                call.Query[pair.Key] = pair.Value.ToString();
            foreach (var pair in context.Request.Headers)
                call.Headers[pair.Key] = pair.Value.ToString();
            using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8))
            {
                call.Body = await reader.ReadToEndAsync();
            }

            Reply reply;
            try
            {
                reply = Dispatch(call);
                // A long-poll read waits until something new arrives or its time is up.
                int seconds;
                if (reply.Empty && int.TryParse(call.Q("longpoll"), out seconds) && seconds > 0)
                {
                    DateTime due = DateTime.UtcNow.AddSeconds(Math.Min(seconds, 30));
                    while (reply.Empty && DateTime.UtcNow < due && !m_stopping.IsCancellationRequested && !context.RequestAborted.IsCancellationRequested)
                    {
                        try
                        {
                            await Task.Delay(50, m_stopping.Token);
                        }
                        catch (TaskCanceledException)
                        {
                            break;
                        }
                        reply = Dispatch(call);
                    }
                }
            }
            catch (Exception e)
            {
                reply = Error(500, e.Message);
            }

            context.Response.StatusCode = reply.Status;
            if (reply.Data != null)
            {
                context.Response.ContentType = "application/octet-stream";
                await context.Response.Body.WriteAsync(reply.Data);
                return;
            }
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(reply.Body != null ? reply.Body.ToJsonString() : "{}");
        }

        private Reply Dispatch(Call call)
        {
            lock (m_lock)
            {
                string first = call.Seg(0);
                if (first == null)
                    return HoustonConfig(call);
                if (first == "houston")
                    return Houston(call);
                if ((first == "v1" || first == "v2") && call.Seg(1) == "profiles" && call.Seg(2) == "sessions" && call.Method == "POST")
                    return UbiSession(call);
                if (first == "public")
                    return RendezVous(call);
                // A RendezVous sandbox: /v1/spaces/<spaceId>/sandboxes/<name>/ and the public path
                // without "/public" and its version, e.g. .../clans/clans/<category>.
                if (first == "v1" && call.Seg(1) == "spaces" && call.Seg(3) == "sandboxes" && call.Path.Length > 5)
                {
                    call.Path = new[] { "public", call.Seg(5), "v1" }.Concat(call.Path.Skip(6)).ToArray();
                    return RendezVous(call);
                }
                if (first == "dlc")
                    return DlcFile(call);
                return Error(404, "unknown path /" + string.Join("/", call.Path));
            }
        }

        #region Helpers

        public static Reply Ok(JsonNode body) => new Reply(200, body);

        public static Reply Error(int status, string message)
            => new Reply(status, new JsonObject { ["errorCode"] = status, ["error_code"] = status, ["message"] = message });

        public static JsonObject ParseObject(string text)
        {
            try
            {
                return JsonNode.Parse(text) as JsonObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// JSON text as a node, or the text itself as a string when it is not JSON.
        /// </summary>
        public static JsonNode ParseOrString(string text)
        {
            if (text == null)
                return null;
            try
            {
                return JsonNode.Parse(text);
            }
            catch (JsonException)
            {
                return JsonValue.Create(text);
            }
        }

        public static JsonNode Clone(JsonNode node) => node != null ? node.DeepClone() : null;

        public static void Merge(JsonObject target, JsonObject source)
        {
            foreach (var pair in source)
                target[pair.Key] = Clone(pair.Value);
        }

        public static string Now() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

        public static List<string> SplitList(string text)
        {
            if (string.IsNullOrEmpty(text))
                return new List<string>();
            return text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        }

        public static int IntOr(string text, int fallback)
        {
            int value;
            return int.TryParse(text, out value) ? value : fallback;
        }

        public static int IntOf(JsonNode node)
        {
            if (node == null)
                return 0;
            double d;
            return double.TryParse(node.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? (int)d : 0;
        }

        /// <summary>
        /// A stable GUID made from a text, so the same login always gets the same ids.
        /// </summary>
        public static string HashGuid(string text) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToString();

        public static JsonObject PageReply(string field, IEnumerable<JsonNode> items, Call call)
        {
            List<JsonNode> all = items.ToList();
            int offset = Math.Max(0, IntOr(call.Q("offset"), 0));
            int limit = Math.Max(0, IntOr(call.Q("limit"), 50));
            return new JsonObject
            {
                [field] = new JsonArray(all.Skip(offset).Take(limit).ToArray()),
                ["offset"] = offset,
                ["limit"] = limit,
                ["total"] = all.Count
            };
        }

        #endregion
    }

    public static class Program
    {
        /// <summary>
        /// dotnet run --project stubs/GameServer -- [port] [dlc folder]; runs until Ctrl+C or
        /// SIGTERM.
        /// </summary>
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 9115;
            var server = new Server();
            server.Start(port, args.Length > 1 ? args[1] : null);
            Console.WriteLine("Game server stand-in listening on " + server.BaseUrl);

            // The host's console lifetime ends the wait on Ctrl+C or SIGTERM.
            server.WaitForShutdown();
            server.Stop();
            return 0;
        }
    }
}
