// Stand-in for the web service that the panel talks to: versions and styles come from service.json,
// each send is kept in memory for 30 minutes and shown as a page. Listens on 127.0.0.1 only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace StubServer
{
    public sealed class Server
    {
        const int MaxSvgBytes = 5 * 1024 * 1024;
        static readonly TimeSpan Keep = TimeSpan.FromMinutes(30);

        readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, object> data;
        readonly Dictionary<string, (DateTime at, string name, string front, string back)> sends = new Dictionary<string, (DateTime, string, string, string)>();
        readonly Queue<DateTime> recent = new Queue<DateTime>();
        readonly string prefix;

        Server(string prefix)
        {
            this.prefix = prefix;
            data = json.Deserialize<Dictionary<string, object>>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "service.json")));
        }

        static void Main(string[] args)
        {
            var prefix = "http://127.0.0.1:" + (args.Length > 0 ? args[0] : "8765") + "/api/";
            Start(prefix);
            Console.WriteLine("serving " + prefix + " (Ctrl+C stops)");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts serving under prefix (such as "http://127.0.0.1:8765/api/") on a background thread.
        /// </summary>
        public static Server Start(string prefix)
        {
            var server = new Server(prefix);
            server.listener.Prefixes.Add(prefix);
            server.listener.Start();
            new Thread(server.Serve) { IsBackground = true }.Start();
            return server;
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                var ctx = listener.GetContext();
                try
                {
                    Handle(ctx, ctx.Request.Url.AbsolutePath.Substring(new Uri(prefix).AbsolutePath.Length));
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    try { Reply(ctx, 500, new { error = "server" }); } catch { }
                }
            }
        }

        void Handle(HttpListenerContext ctx, string path)
        {
            var method = ctx.Request.HttpMethod;
            if (method == "GET" && path == "version")
                Reply(ctx, 200, new { latest = data["latest"], min = data["min"], url = prefix + "download" });
            else if (method == "GET" && path == "styles")
                Reply(ctx, 200, new { styles = data["styles"] });
            else if (method == "POST" && path == "send")
                Send(ctx);
            else if (method == "GET" && path == "download")
                Page(ctx, 200, "<h1>Panel " + data["latest"] + "</h1><p>Build RentaRio.dll " + data["latest"] + " and install it as the README says.</p>");
            else if (method == "GET" && path.StartsWith("open/") && sends.TryGetValue(path.Substring(5), out var sent) && DateTime.UtcNow - sent.at < Keep)
                Page(ctx, 200, "<h1>" + WebUtility.HtmlEncode(sent.name) + "</h1><div>" + sent.front + "</div><div" + (sent.back == null ? " style=\"transform:scaleX(-1)\">" + sent.front : ">" + sent.back) + "</div>");
            else
                Page(ctx, 404, "<h1>Not found</h1><p>This page does not exist or has expired.</p>");
        }

        void Send(HttpListenerContext ctx)
        {
            string text;
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) text = reader.ReadToEnd();
            var body = json.Deserialize<Dictionary<string, object>>(text) ?? new Dictionary<string, object>();
            var now = DateTime.UtcNow;
            while (recent.Count > 0 && now - recent.Peek() > TimeSpan.FromMinutes(1)) recent.Dequeue();
            recent.Enqueue(now);

            var styleId = body.TryGetValue("style", out var s) ? s as string : null;
            var style = ((IEnumerable)data["styles"]).OfType<Dictionary<string, object>>().FirstOrDefault(d => (string)d["id"] == styleId);
            var front = body.TryGetValue("svg", out var f) ? f as string ?? "" : "";
            var back = body.TryGetValue("back", out var b) ? b as string : null;
            if (recent.Count > 10)
                Reply(ctx, 429, new { error = "too-many-requests" });
            else if (Older(body.TryGetValue("plugin", out var p) ? p as string : null, (string)data["min"]))
                Reply(ctx, 426, new { error = "plugin-outdated" });
            else if (style == null)
                Reply(ctx, 400, new { error = "bad-style" });
            else if (back != null && !(bool)style["backArt"])
                Reply(ctx, 400, new { error = "back-not-supported" });
            else if (Encoding.UTF8.GetByteCount(front) > MaxSvgBytes || (back != null && Encoding.UTF8.GetByteCount(back) > MaxSvgBytes))
                Reply(ctx, 413, new { error = "svg-too-large" });
            else
            {
                var id = Guid.NewGuid().ToString("N");
                foreach (var old in sends.Where(e => now - e.Value.at >= Keep).Select(e => e.Key).ToList()) sends.Remove(old);
                sends[id] = (now, (string)style["nameEn"] + " / " + (string)style["nameTh"], front, back);
                Reply(ctx, 200, new { url = prefix + "open/" + id });
            }
        }

        static bool Older(string version, string min)
        {
            var a = (version ?? "").Split('.');
            var b = min.Split('.');
            for (var i = 0; i < 3; i++)
            {
                int.TryParse(i < a.Length ? a[i] : "0", out var x);
                int.TryParse(i < b.Length ? b[i] : "0", out var y);
                if (x != y) return x < y;
            }
            return false;
        }

        void Reply(HttpListenerContext ctx, int status, object answer)
        {
            Write(ctx, status, "application/json; charset=utf-8", json.Serialize(answer));
        }

        static void Page(HttpListenerContext ctx, int status, string body)
        {
            Write(ctx, status, "text/html; charset=utf-8", "<!DOCTYPE html><html><head><meta charset=\"utf-8\"></head><body>" + body + "</body></html>");
        }

        static void Write(HttpListenerContext ctx, int status, string type, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }
}
