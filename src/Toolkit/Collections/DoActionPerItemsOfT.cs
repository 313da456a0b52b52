using System;
using System.Collections.Generic;

namespace Torrimex.Toolkit.Collections
{
    /// <summary>
    /// Selects every matching item first, then calls the callback on each, so the callback may
    /// remove items from the collection.
    /// </summary>
    public static class DoActionPerItems<T>
    {
        public static void Execute(IEnumerable<T> items, Predicate<T> select, Action<T> callback)
        {
            foreach (T item in new List<T>(items).FindAll(select))
            {
                callback(item);
            }
        }
    }
}
