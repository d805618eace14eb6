using System;

namespace Rebar.Util
{

    /// @ingroup Utilities
    /// @{

    /// <summary>
    /// Utilities for extenting/replacing System.Enum functionality.
    /// </summary>
    // http://stackoverflow.com/questions/105372/how-to-enumerate-an-enum
    // http://unitypatterns.com/working-with-enums/
    // http://www.codeproject.com/Articles/7099/The-A-Z-of-Programming-with-C-NET-Enumerations

    public static class EnumUtil
    {
        /// <summary>
        /// Get all the possible values of an enum
        /// </summary>
        /// <typeparam name="T">Type of enum</typeparam>
        /// <param name="signedOrder">True signed order versus unsigned order</param>
        /// <returns>array of differing values of T</returns>
        public static T[] GetValues<T>(bool signedOrder = true)
            where T : struct
        {
            return (T[])GetValues(typeof(T), signedOrder);
        }

        /// <summary>
        /// Get all the possible values of an enum
        /// </summary>
        /// <param name="t">Type of enum</param>
        /// <param name="signedOrder">True signed order versus unsigned order</param>
        /// <returns>array of differing values of t</returns>
        public static Array GetValues(Type t, bool signedOrder = true)
        {
            Array enumValues = Enum.GetValues(t);

            if (signedOrder)
            {
                Array.Sort(enumValues);
            }

            return enumValues;
        }

        /// <summary>
        /// Get all the possible names of an enum
        /// </summary>
        /// <typeparam name="T">Type of enum</typeparam>
        /// <param name="signedOrder">True signed order versus unsigned order</param>
        /// <returns>array of names of type T</returns>
        public static string[] GetNames<T>(bool signedOrder = true)
            where T : struct
        {
            return GetNames(typeof(T), signedOrder);
        }


        /// <summary>
        /// Get all the possible names of an enum
        /// </summary>
        /// <param name="t">Type of enum</param>
        /// <param name="signedOrder">True signed order versus unsigned order</param>
        /// <returns>array of names of type t</returns>
        public static string[] GetNames(Type t, bool signedOrder = true)
        {
            string[] names = Enum.GetNames(t);

            if (signedOrder)
            {
                Array values = Enum.GetValues(t);
                if ((int)values.GetValue(values.GetLength(0) - 1) < 0)
                {
                    Array.Sort(values, names);
                    return names;
                }
            }

            return names;
        }
    }

    /// @}
}
