using System;
using System.Collections.Generic;

namespace Welbevik.Archivar.UI 
{
    /// <summary>
    /// Process-wide message bus keyed by token; callbacks stay registered until Unregister is
    /// called.
    /// </summary>
    public static class Mediator
    {
        static IDictionary<String, List<Action<Object>>> pl_dict = new Dictionary<String, List<Action<Object>>>();

        public static void Register(String token, Action<Object> callback)
        {
            if (!pl_dict.ContainsKey(token))
            {
                var list = new List<Action<Object>>();
                list.Add(callback);
                pl_dict.Add(token, list);
            }
            else
            {
                var found = false;

                // Duplicates are detected by delegate equality (target and method), so another
                // instance with the same handler method is added too.
                foreach (var item in pl_dict[token])
                {
                    if (item.Equals(callback))
                        found = true;
                }

                if (!found)
                    pl_dict[token].Add(callback);
            }
        }

        public static void Unregister(String token, Action<Object> callback)
        {
            // Remove uses delegate equality, so it only removes the exact target and method that
            // were registered.
            if (pl_dict.ContainsKey(token))
                pl_dict[token].Remove(callback);
        }

        public static void NotifyColleagues(String token, Object args)
        {
            if (pl_dict.ContainsKey(token))
            {
                // Callbacks run synchronously on the caller's thread, in registration order. A copy
                // of the list is walked, so a callback may register or unregister meanwhile.
                foreach (var callback in pl_dict[token].ToArray())
                {
                    callback(args);
                }
            }
        }
    }
}
