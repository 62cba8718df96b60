using System.Collections.Generic;

namespace MathcadFileAccess
{
    /// <summary>
    /// An ordered list of key and value pairs, filled by a collection initializer of { key, value }.
    /// </summary>
    public class KeyValueList<TKey, TValue> : List<KeyValuePair<TKey, TValue>>
    {
        public void Add(TKey key, TValue value)
        {
            Add(new KeyValuePair<TKey, TValue>(key, value));
        }
    }
}
