// Stand-in for the resource host: answers the asset bundle downloads (GET or POST of
// baseurl/<name>, baseurl = this server + Api.BundlePath) with the file of that name in Data/bundles/.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace GameServer
{
    public static class Bundles
    {
        public static async Task<bool> TryHandle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string prefix = Api.BundlePath.TrimEnd('/') + "/";
            if (!path.StartsWith(prefix, StringComparison.Ordinal)) return false;

            string name = Uri.UnescapeDataString(path.Substring(prefix.Length));
            string file = Path.Combine(ApiContent.folder, "bundles", name);
            HttpListenerResponse response = context.Response;
            if (name.Length == 0 || name.IndexOfAny(new[] { '/', '\\' }) >= 0 || name.StartsWith(".") || !File.Exists(file)
                || (context.Request.HttpMethod != "GET" && context.Request.HttpMethod != "POST"))
            {
                response.StatusCode = 404;
                response.Close();
                return true;
            }

            byte[] data = await File.ReadAllBytesAsync(file);
            response.StatusCode = 200;
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = data.Length;
            await response.OutputStream.WriteAsync(data, 0, data.Length);
            response.Close();
            return true;
        }
    }
}
