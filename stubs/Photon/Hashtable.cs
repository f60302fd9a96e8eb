// Stand-in for ExitGames.Client.Photon.Hashtable (Photon's client library): the table of room and
// player properties. Reading a missing key gives null instead of throwing.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }

        public new object this[object key]
        {
            get
            {
                object value;
                TryGetValue(key, out value);
                return value;
            }
            set { base[key] = value; }
        }

        public override string ToString()
        {
            var parts = new List<string>();
            foreach (KeyValuePair<object, object> kv in this)
                parts.Add(kv.Key + "=" + (kv.Value ?? "null"));
            return "{" + string.Join(", ", parts) + "}";
        }
    }
}
