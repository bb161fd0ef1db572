/*
 * Wraps a Dictionary keyed by a Pair struct so values can be stored, checked and looked up by two
 * separate keys through a two-argument indexer.
 */
using System.Collections.Generic;


namespace PrineNix.SCMImporter.Collections
{
    public class TwoKeyDictionary<K1, K2, V>
    {
        private readonly Dictionary<Pair, V> map = new Dictionary<Pair, V>();

        public Dictionary<Pair, V> Map => map;

        public V this[K1 k1, K2 k2]
        {
            // As with Dictionary, the getter throws KeyNotFoundException for a pair that was never
            // set, so check ContainsKey first.
            get { return map[new Pair(k1, k2)]; }
            set { map[new Pair(k1, k2)] = value; }
        }

        public bool ContainsKey(K1 k1, K2 k2)
            => map.ContainsKey(new Pair(k1, k2));

        public int Count => map.Count;
        
        public Dictionary<Pair, V>.Enumerator GetEnumerator()
            => map.GetEnumerator();


        public struct Pair
        {
            public K1 First;
            public K2 Second;

            public Pair(K1 k1, K2 k2)
            {
                First = k1;
                Second = k2;
            }

            public override int GetHashCode()
            {
                // Equal pairs give equal hashes; a null key in either slot throws here.
                return First.GetHashCode() ^ Second.GetHashCode();
            }
        }
    }
}
