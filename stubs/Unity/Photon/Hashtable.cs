// Stand-in for Photon's ExitGames.Client.Photon.Hashtable: the key/value table of custom properties.
// Plain: a dictionary whose indexer gives null for a missing key (Photon's table does not throw there).
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(int capacity) : base(capacity) { }

        /// <summary>The value of the key, or null when the table does not hold it.</summary>
        public new object this[object key]
        {
            get => TryGetValue(key, out object value) ? value : null;
            set => base[key] = value;
        }

        public override string ToString() => "{" + string.Join(", ", this.Select(p => $"{p.Key}={p.Value ?? "null"}")) + "}";
    }
}
