/*
 * Adds an eager ForEach to any IEnumerable, calling the action once per item in enumeration order.
 */
using System;
using System.Collections.Generic;

namespace org.ElvoMex.Tools.Utils
{
    public static class EnumerableUtils
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
