// Stand-in for the game's HTTP API (index.php/...): reads the client's form, answers from the
// state that earlier requests stored (ApiState) and the content files in Data/ (ApiContent).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServer
{
    public static class Api
    {
        /// <summary>Where the resource list says the bundles are: baseurl = this server + BundlePath.</summary>
        public const string BundlePath = "/bundles";

        public const int OK = 200;

        static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        public static async Task Handle(HttpListenerContext context)
        {
            if (await AdServer.TryHandle(context) || await Bundles.TryHandle(context)) return;

            string path = context.Request.Url.AbsolutePath;
            int index = path.IndexOf("index.php/", StringComparison.Ordinal);
            if (index < 0)
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }
            string route = path.Substring(index + "index.php/".Length).Trim('/');
            var request = new ApiRequest(route, await ReadForm(context.Request), context.Request);

            if (route == "gicon")
            {
                byte[] icon;
                lock (ApiState.Lock) icon = ApiIcons.GetIcon(request);
                await Send(context, icon, "application/octet-stream");
                return;
            }

            JsonObject reply;
            try
            {
                lock (ApiState.Lock) reply = ApiHandlers.Dispatch(request);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[GameServer] " + route + ": " + e);
                reply = Status(400);
            }
            reply["sysdate"] = ApiState.DateText(ApiState.Now);
            await Send(context, Encoding.UTF8.GetBytes(reply.ToJsonString(JsonOptions)), "application/json; charset=utf-8");
        }

        /// <summary>A reply carrying only result.status.</summary>
        public static JsonObject Status(int status)
        {
            return new JsonObject { ["result"] = new JsonObject { ["status"] = status } };
        }

        static async Task Send(HttpListenerContext context, byte[] body, string type)
        {
            context.Response.StatusCode = 200;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
            context.Response.Close();
        }

        static async Task<Dictionary<string, string>> ReadForm(HttpListenerRequest request)
        {
            var form = new Dictionary<string, string>();
            AddPairs(form, request.Url.Query.TrimStart('?'));
            if (!request.HasEntityBody) return form;
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                await request.InputStream.CopyToAsync(buffer);
                body = buffer.ToArray();
            }
            string type = request.ContentType ?? "";
            if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                ReadMultipart(form, body, type);
            else
                AddPairs(form, Encoding.UTF8.GetString(body));
            return form;
        }

        static void AddPairs(Dictionary<string, string> form, string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string key = Decode(eq < 0 ? pair : pair.Substring(0, eq));
                form[key] = eq < 0 ? "" : Decode(pair.Substring(eq + 1));
            }
        }

        static string Decode(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        /// <summary>Text parts become fields; a file part's bytes become the field's base64 text.</summary>
        static void ReadMultipart(Dictionary<string, string> form, byte[] body, string type)
        {
            int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (b < 0) return;
            string boundary = type.Substring(b + 9).Trim().Trim('"');
            byte[] marker = Encoding.ASCII.GetBytes("--" + boundary);
            int pos = IndexOf(body, marker, 0);
            while (pos >= 0)
            {
                int start = pos + marker.Length;
                if (start + 2 <= body.Length && body[start] == '-' && body[start + 1] == '-') break;
                int next = IndexOf(body, marker, start);
                if (next < 0) break;
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                if (headerEnd < 0 || headerEnd > next) break;
                string headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
                int dataStart = headerEnd + 4;
                int dataEnd = next - 2;
                string name = HeaderParam(headers, "name");
                if (name != null && dataEnd >= dataStart)
                {
                    var data = new byte[dataEnd - dataStart];
                    Array.Copy(body, dataStart, data, 0, data.Length);
                    form[name] = HeaderParam(headers, "filename") != null ? Convert.ToBase64String(data) : Encoding.UTF8.GetString(data);
                }
                pos = next;
            }
        }

        static string HeaderParam(string headers, string key)
        {
            string look = key + "=\"";
            int i = headers.IndexOf("; " + look, StringComparison.OrdinalIgnoreCase);
            if (i < 0) return null;
            i += look.Length + 2;
            int end = headers.IndexOf('"', i);
            return end < 0 ? null : headers.Substring(i, end - i);
        }

        static int IndexOf(byte[] data, byte[] find, int from)
        {
            for (int i = from; i <= data.Length - find.Length; i++)
            {
                int j = 0;
                while (j < find.Length && data[i + j] == find[j]) j++;
                if (j == find.Length) return i;
            }
            return -1;
        }
    }

    /// <summary>One API call: its route and the fields of its form.</summary>
    public class ApiRequest
    {
        public readonly string route;
        public readonly Dictionary<string, string> form;
        public readonly string baseUrl;

        public ApiRequest(string route, Dictionary<string, string> form, HttpListenerRequest request)
        {
            this.route = route;
            this.form = form;
            baseUrl = request == null ? "http://127.0.0.1" : request.Url.Scheme + "://" + request.Url.Authority;
        }

        public bool Has(string key) { return form.ContainsKey(key); }

        public string Text(string key, string fallback = "")
        {
            return form.TryGetValue(key, out string v) ? v : fallback;
        }

        public int Int(string key, int fallback = 0)
        {
            return form.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : fallback;
        }

        public List<int> Ints(string key)
        {
            var list = new List<int>();
            foreach (string part in Text(key).Split(','))
                if (int.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int n)) list.Add(n);
            return list;
        }
    }
}
