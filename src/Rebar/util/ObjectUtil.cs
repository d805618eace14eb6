using System.Collections.Generic;

namespace Rebar.Util
{
    public static class ObjectUtil
    {
        /// <summary>
        /// Equals that allows nulls.
        /// </summary>
        public static bool IsEqual<T>(T a, T b)
        {
            return EqualityComparer<T>.Default.Equals(a, b);
        }
    }
}
