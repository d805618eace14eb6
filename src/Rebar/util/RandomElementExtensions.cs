using System.Collections.Generic;

namespace Rebar.Util
{
    public static class RandomElementExtensions
    {
        /// <summary>
        /// A random element of the list, or the default value when the list is empty.
        /// </summary>
        public static T RandomElement<T>(this IList<T> list)
        {
            if (list.Count == 0)
            {
                return default(T);
            }
            return list[UnityEngine.Random.Range(0, list.Count)];
        }
    }
}
