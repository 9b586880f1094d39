/*
 * Sends HTTP requests with JSON bodies to a remote API and parses JSON-object replies into an
 * ApiResult, compares dotted version strings, stores string settings in a per-user JSON file, and
 * defines a record of export counters. The API address can be overridden through an environment
 * variable when Api is first used. Send catches its own failures and reports them in the result:
 * Status 0 with "error" set to "network", or "error" set to "http-<status>" when the reply is not
 * a JSON object. Settings reads its file the first time it is used and rewrites the whole file on
 * each Set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace QuariDex
{
    sealed class ApiResult
    {
        /// <summary>
        /// 0 means no HTTP response was received; otherwise this holds the HTTP status code,
        /// including 4xx and 5xx.
        /// </summary>
        public int Status = 0;
        /// <summary>
        /// Starts empty so callers can look up keys such as "error" without a null check.
        /// </summary>
        public Dictionary<string, object> Body = new Dictionary<string, object>();
    }

    static class Api
    {
        public const string Version = "0.2.0";
        public static string BaseUrl = "https://jalrivia3d.example/api";
        /// <summary>
        /// The length limit is raised to int.MaxValue so large request and reply bodies are not
        /// rejected.
        /// </summary>
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        static Api()
        {
            // Adds TLS 1.2 to the protocols already enabled; failures are ignored.
            try { ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12; } catch { }
            var env = Environment.GetEnvironmentVariable("JALRIVIA3D_SEND_API");
            // Trailing slashes are trimmed because paths are appended directly, so callers pass
            // paths that begin with "/".
            if (!string.IsNullOrEmpty(env)) BaseUrl = env.TrimEnd('/');
        }

        public static ApiResult Get(string path, int timeoutMs = 20000) { return Send("GET", path, null, timeoutMs); }
        public static ApiResult Post(string path, object body, int timeoutMs = 60000) { return Send("POST", path, body, timeoutMs); }

        static ApiResult Send(string method, string path, object body, int timeoutMs)
        {
            var res = new ApiResult();
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(BaseUrl + path);
                req.Method = method;
                req.Timeout = timeoutMs;
                req.ReadWriteTimeout = timeoutMs;
                req.UserAgent = "RentaRio-CorelDRAW/" + Version;
                if (body != null)
                {
                    var data = Encoding.UTF8.GetBytes(Json.Serialize(body));
                    req.ContentType = "application/json; charset=utf-8";
                    req.ContentLength = data.Length;
                    using (var stream = req.GetRequestStream()) { stream.Write(data, 0, data.Length); }
                }
                HttpWebResponse http;
                try { http = (HttpWebResponse)req.GetResponse(); }
                catch (WebException ex) when (ex.Response is HttpWebResponse er) { http = er; }
                using (http)
                using (var reader = new StreamReader(http.GetResponseStream(), Encoding.UTF8))
                {
                    res.Status = (int)http.StatusCode;
                    var text = reader.ReadToEnd();
                    // A JSON "null" reply gives null, so the empty dictionary is kept; a reply
                    // that is not a JSON object throws and records, for example, "http-500".
                    try { res.Body = Json.Deserialize<Dictionary<string, object>>(text) ?? res.Body; }
                    catch { res.Body["error"] = "http-" + res.Status; }
                }
            }
            catch (Exception) { res.Status = 0; res.Body["error"] = "network"; }
            return res;
        }

        /// <summary>
        /// Returns a negative, zero or positive number over the first three numeric parts, e.g.
        /// "0.2.0" vs "0.10" gives [0,2,0] vs [0,10,0], so 2-10 = -8.
        /// </summary>
        public static int CompareVersions(string a, string b)
        {
            var va = Parts(a);
            var vb = Parts(b);
            for (var i = 0; i < 3; i++)
            {
                if (va[i] != vb[i]) return va[i] - vb[i];
            }
            return 0;
        }

        static int[] Parts(string v)
        {
            var p = new int[3];
            var seg = (v ?? "").Split('.');
            // Missing or non-numeric parts count as 0, so "1.x" becomes [1,0,0]; parts after the
            // third are ignored.
            for (var i = 0; i < 3 && i < seg.Length; i++) int.TryParse(seg[i], out p[i]);
            return p;
        }
    }

    static class Settings
    {
        static readonly string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jalrivia3D", "send-corel.json");
        static Dictionary<string, object> data;

        static Dictionary<string, object> Data
        {
            get
            {
                // Cached after the first read, so later outside edits to the file are not seen.
                if (data != null) return data;
                try { data = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(FilePath)); }
                catch { }
                // A file that is missing, unreadable or holds "null" gives an empty dictionary.
                return data ?? (data = new Dictionary<string, object>());
            }
        }

        public static string Get(string key, string fallback)
        {
            object v;
            // Values that are not strings, or are empty strings, return the fallback.
            return Data.TryGetValue(key, out v) && v is string s && s.Length > 0 ? s : fallback;
        }

        public static void Set(string key, string value)
        {
            // The in-memory value is kept even if the write below fails.
            Data[key] = value;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                // Writes UTF-8 without a BOM.
                File.WriteAllText(FilePath, new JavaScriptSerializer().Serialize(Data), new UTF8Encoding(false));
            }
            catch { }
        }
    }

    public sealed class ExportReport
    {
        public int Shapes;
        public int Texts;
        public int SkippedRaster;
        public int StrokeOnly;
        public int SkippedHidden;
        public int OpenPaths;
        public int Unsupported;
        public double WidthMm;
        public double HeightMm;
        public List<string> Notes = new List<string>();
        public string Document = "";
        public string AppVersion = "";
    }
}
