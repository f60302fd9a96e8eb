// Stand-in for the ad server (index.php/get_adnetwork and exec_ad_result[_movie|_interstitial]).
// Requests and replies are MessagePack maps. The network list names each network that the client
// has an adapter for, with plain parameters; results are counted and acknowledged with an empty map.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MessagePack;
using MessagePack.Resolvers;

namespace GameServer
{
    public static class AdServer
    {
        const string Prefix = "/index.php/";

        static readonly MessagePackSerializerOptions Options = ContractlessStandardResolver.Options;

        static int resultCount;

        /// <summary>The number of ad results that clients have sent.</summary>
        public static int resultsReceived { get { return Volatile.Read(ref resultCount); } }

        public static async Task<bool> TryHandle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            int index = path.IndexOf(Prefix, StringComparison.Ordinal);
            if (index < 0) return false;
            string route = path.Substring(index + Prefix.Length).Trim('/');
            if (route != "get_adnetwork" && !route.StartsWith("exec_ad_result", StringComparison.Ordinal)) return false;

            Dictionary<object, object> request = await ReadRequest(context.Request);
            object reply;
            if (route == "get_adnetwork")
            {
                reply = AdNetworks(Text(request, "ad_type"));
            }
            else
            {
                int count = request.TryGetValue("result", out object results) && results is object[] list ? list.Length : 0;
                Interlocked.Add(ref resultCount, count);
                reply = new Dictionary<string, object>();
            }

            byte[] body = MessagePackSerializer.Serialize<object>(reply, Options);
            context.Response.StatusCode = 200;
            context.Response.ContentType = "application/x-msgpack";
            context.Response.ContentLength64 = body.Length;
            await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
            context.Response.Close();
            return true;
        }

        /// <summary>
        /// The named instance "zensatra" gets the maker's own banner network with no banner to show;
        /// the default instance gets a nend banner, the four movie networks and the two nend
        /// interstitials. Every value is a string, as the client reads them.
        /// </summary>
        static Dictionary<string, object> AdNetworks(string adType)
        {
            if (adType == "zensatra")
            {
                return new Dictionary<string, object>
                {
                    ["adnetwork"] = new object[]
                    {
                        new Dictionary<string, object> { ["ad_code"] = "zensatra", ["priority"] = "1", ["zensatra_ads"] = new object[0] },
                    },
                };
            }
            return new Dictionary<string, object>
            {
                ["adnetwork"] = new object[]
                {
                    new Dictionary<string, object> { ["ad_code"] = "nend", ["priority"] = "1", ["api_key"] = "banner-key", ["spot_id"] = "1" },
                },
                ["movie"] = new object[]
                {
                    new Dictionary<string, object> { ["movie_code"] = "unity_ads", ["priority"] = "4", ["game_id"] = "1" },
                    new Dictionary<string, object> { ["movie_code"] = "maio", ["priority"] = "3", ["media_id"] = "media" },
                    new Dictionary<string, object> { ["movie_code"] = "nend", ["priority"] = "2", ["api_key"] = "movie-key", ["spot_id"] = "2" },
                    new Dictionary<string, object> { ["movie_code"] = "applovin", ["priority"] = "1" },
                },
                ["interstitial"] = new object[]
                {
                    new Dictionary<string, object> { ["ad_code"] = "nend_video", ["priority"] = "2", ["api_key"] = "video-key", ["spot_id"] = "3" },
                    new Dictionary<string, object> { ["ad_code"] = "nend_full", ["priority"] = "1", ["api_key"] = "board-key", ["spot_id"] = "4" },
                },
            };
        }

        static async Task<Dictionary<object, object>> ReadRequest(HttpListenerRequest request)
        {
            var buffer = new MemoryStream();
            await request.InputStream.CopyToAsync(buffer);
            if (buffer.Length == 0) return new Dictionary<object, object>();
            try
            {
                return MessagePackSerializer.Deserialize<object>(buffer.ToArray(), Options) as Dictionary<object, object>
                    ?? new Dictionary<object, object>();
            }
            catch (MessagePackSerializationException)
            {
                return new Dictionary<object, object>();
            }
        }

        static string Text(Dictionary<object, object> map, string key)
        {
            return map.TryGetValue(key, out object value) && value != null ? value.ToString() : string.Empty;
        }
    }
}
