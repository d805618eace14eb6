using System;
using System.Collections.Generic;

namespace Rebar.Util
{
    /// <summary>
    /// A List used as a stack (Push, Pop, Peek at its end) or as a queue (Enqueue at its end, Dequeue from its start).
    /// </summary>
    public static class ListExtensions
    {
        public static void Push<T>(this List<T> list, T item)
        {
            list.Add(item);
        }

        public static T Pop<T>(this List<T> list)
        {
            T item = list.Peek();
            list.RemoveAt(list.Count - 1);
            return item;
        }

        public static T Peek<T>(this List<T> list)
        {
            if (list.Count == 0)
            {
                throw new InvalidOperationException("The list is empty");
            }
            return list[list.Count - 1];
        }

        public static void Enqueue<T>(this List<T> list, T item)
        {
            list.Add(item);
        }

        public static T Dequeue<T>(this List<T> list)
        {
            if (list.Count == 0)
            {
                throw new InvalidOperationException("The list is empty");
            }
            T item = list[0];
            list.RemoveAt(0);
            return item;
        }
    }
}
