using System;
using System.Collections;
using System.Linq;

namespace Torrimex.Toolkit.Collections
{
    /// <summary>
    /// Selects every matching item first, then calls the callback on each, so the callback may
    /// remove items from the collection.
    /// </summary>
    public static class DoActionPerItems
    {
        public delegate void DoActionCallback(object item);

        public static void Execute(ICollection items, Predicate<object> select, DoActionCallback callback)
        {
            DoActionPerItems<object>.Execute(items.Cast<object>(), select, new Action<object>(callback));
        }
    }
}
