/*
 * Adds a SingleOrDefault overload that throws with a message chosen by the caller when more than
 * one element matches.
 */
using System;
using System.Collections.Generic;

namespace velriRel.Common
{
    public static class LinqHelpers
    {
        public static TSource SingleOrDefault<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate, string errorMessage)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (predicate == null) throw new ArgumentNullException("predicate");

            using (var enumerator = source.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    TSource result = enumerator.Current;

                    if (predicate(result))
                    {
                        // After the first match, the rest of the sequence is scanned to detect a
                        // second match, so a single match enumerates the whole source.
                        while (enumerator.MoveNext())
                        {
                            if (predicate(enumerator.Current))
                                throw new InvalidOperationException(errorMessage);
                        }
                        return result;
                    }
                }
            }

            // No match, including an empty source, yields default(TSource), for example null for
            // reference types or 0 for int.
            return default;
        }
    }
}
