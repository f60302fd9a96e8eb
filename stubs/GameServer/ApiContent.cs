// Stand-in for the game API's content: the master tables, news, notices, gifts and triggers from
// the JSON files in Data/, and the resource list from the files in Data/bundles/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class ApiContent
    {
        public static string folder = Path.Combine(AppContext.BaseDirectory, "Data");

        static JsonObject master;
        static JsonObject content;

        /// <summary>The master tables and the request field that carries the client's version of each.</summary>
        static readonly (string table, string field)[] Tables =
        {
            ("mst_character", "mv_char"),
            ("mst_player", "mv_play"),
            ("mst_explan_name", "mv_expl"),
            ("mst_explan_desc", "mv_expl"),
            ("mst_stampgroup", "mv_stmp"),
            ("mst_stamp", "mv_stmp"),
            ("mst_ng_word", "mv_ngw"),
            ("mst_theme_word", "mv_tw"),
            ("mst_shop", "mv_shop"),
            ("mst_event", "mv_ev"),
        };

        static JsonObject Master
        {
            get { return master ?? (master = (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "master.json")))); }
        }

        static JsonObject Content
        {
            get { return content ?? (content = (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "news.json")))); }
        }

        public static JsonArray Rows(string table)
        {
            return Master[table]?["list"] as JsonArray ?? new JsonArray();
        }

        static int Version(string table)
        {
            return (int?)Master[table]?["ver"] ?? 0;
        }

        /// <summary>The define table's VERSION row.</summary>
        static int DefineVersion
        {
            get
            {
                foreach (JsonNode row in Rows("mst_define"))
                    if ((string)row["name"] == "VERSION") return (int)row["vint"];
                return Version("mst_define");
            }
        }

        /// <summary>An int setting of the define table; 0 when absent.</summary>
        public static int Define(string name)
        {
            foreach (JsonNode row in Rows("mst_define"))
                if ((string)row["name"] == name) return (int?)row["vint"] ?? 0;
            return 0;
        }

        /// <summary>The tables whose version differs from the one the client sent.</summary>
        public static JsonObject MasterBlock(ApiRequest request)
        {
            var block = new JsonObject();
            if (request.Int("defver", -1) != DefineVersion)
                block["mst_define"] = Rows("mst_define").DeepClone();
            foreach (var (table, field) in Tables)
            {
                if (Master[table] == null) continue;
                if (request.Int(field, -1) == Version(table)) continue;
                block[table] = new JsonObject { ["ver"] = Version(table), ["list"] = Rows(table).DeepClone() };
            }
            return block;
        }

        public static bool PlayerEnabled(int playerId)
        {
            return Rows("mst_player").Any(r => (int)r["id"] == playerId && (int)r["enable"] > 0);
        }

        public static bool CharacterExists(int charaId)
        {
            return Rows("mst_character").Any(r => (int)r["id"] == charaId);
        }

        public static IEnumerable<int> PurchasableCharacters()
        {
            return Rows("mst_character").Where(r => (int)r["usedf"] == 0 && ((int)r["open"] & 2) != 0).Select(r => (int)r["id"]);
        }

        /// <summary>Each NG word with its level bits.</summary>
        public static IEnumerable<(string word, int status)> NgWords()
        {
            return Rows("mst_ng_word").Select(r => ((string)r["word"], (int)r["status"]));
        }

        public static JsonObject Article(int articleId)
        {
            return Rows("mst_shop").FirstOrDefault(r => (int)r["a_id"] == articleId) as JsonObject;
        }

        public static JsonObject ArticleByCode(string code)
        {
            return Rows("mst_shop").FirstOrDefault(r => (string)r["code"] == code) as JsonObject;
        }

        public static IEnumerable<JsonObject> ContentList(string key)
        {
            return (Content[key] as JsonArray ?? new JsonArray()).OfType<JsonObject>();
        }

        /// <summary>
        /// Each file of Data/bundles is one bundle named by its file name. The version is taken from
        /// the names and sizes, so it changes when the bundles change.
        /// </summary>
        public static (int version, List<string> names) Bundles()
        {
            string dir = Path.Combine(folder, "bundles");
            var names = new List<string>();
            int version = 1;
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string name = Path.GetFileName(file);
                    if (name.StartsWith(".")) continue;
                    names.Add(name);
                    long length = new FileInfo(file).Length;
                    foreach (char c in name + ":" + length) version = unchecked(version * 31 + c);
                }
            }
            if (names.Count > 0) version = (version & 0x3fffffff) % 999999 + 2;
            return (version, names);
        }
    }
}
