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
        static IDictionary<String, List<Action<Object>>> _callbacks = new Dictionary<String, List<Action<Object>>>();

        public static void Register(String token, Action<Object> callback)
        {
            if (!_callbacks.ContainsKey(token))
            {
                var list = new List<Action<Object>>();
                list.Add(callback);
                _callbacks.Add(token, list);
            }
            else
            {
                var found = false;

                // Duplicates are detected by delegate equality (target and method), so another
                // instance with the same handler method is added too.
                foreach (var item in _callbacks[token])
                {
                    if (item.Equals(callback))
                        found = true;
                }

                if (!found)
                    _callbacks[token].Add(callback);
            }
        }

        public static void Unregister(String token, Action<Object> callback)
        {
            // Remove uses delegate equality, so it only removes the exact target and method that
            // were registered.
            if (_callbacks.ContainsKey(token))
                _callbacks[token].Remove(callback);
        }

        public static void NotifyColleagues(String token, Object args)
        {
            if (_callbacks.ContainsKey(token))
            {
                // Callbacks run synchronously on the caller's thread, in registration order. A copy
                // of the list is walked, so a callback may register or unregister meanwhile.
                foreach (var callback in _callbacks[token].ToArray())
                {
                    callback(args);
                }
            }
        }
    }
}
