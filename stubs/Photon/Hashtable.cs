// Stand-in for ExitGames.Client.Photon.Hashtable: the dictionary of custom properties; a missing key reads as null.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable()
        {
        }

        internal Hashtable(IDictionary<object, object> source) : base(source)
        {
        }

        public new object this[object key]
        {
            get => TryGetValue(key, out object value) ? value : null;
            set => base[key] = value;
        }
    }
}
