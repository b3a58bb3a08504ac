/*
 * A list of key/value pairs used like a dictionary: it keeps insertion order and allows duplicate
 * keys. The extension builds one from any sequence by projecting each item to a key and a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace velriRel.Common
{
    [Serializable]
    public class CustomDictionary<TKey, TValue> : List<KeyValuePair<TKey, TValue>>
    {
        public CustomDictionary(IEnumerable<KeyValuePair<TKey, TValue>> source) : base(source)
        {
        }

        public CustomDictionary()
        {
        }

        /// <summary>
        /// Keys are not checked, so each call appends a new pair, even when the key is already
        /// present.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            base.Add(new KeyValuePair<TKey, TValue>(key, value));
        }
    }

    public static class CustomDictionaryExtension
    {
        public static CustomDictionary<TKey, TElement> ToCustomDictionary<TSource, TKey, TElement>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector)
        {
            return new CustomDictionary<TKey, TElement>(
                source.Select(s => new KeyValuePair<TKey, TElement>(keySelector(s), elementSelector(s))));
        }
    }
}
