using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Rebar.Util
{
    /// <summary>Native plugin utility functions</summary>
    public static class NativeUtil
    {
        internal const string DllName = "Rebar";
    
        /// <summary>Count the elements in an IntPtr array</summary>
        /// <param name="pointerArray">The null-terminated array of pointers</param>
        /// <returns>The number of pointers in the array</returns>
        public static int CountArrayElements(IntPtr pointerArray)
        {
            if (pointerArray == IntPtr.Zero)
                return 0;
    
            int result = 0;
            while (Marshal.ReadIntPtr(pointerArray, result * IntPtr.Size) != IntPtr.Zero)
            {
                result++;
            }
            return result;
        }
    
        /// <summary>Convert an IntPtr to a String array</summary>
        /// <param name="ptr">The pointer to convert</param>
        /// <returns>The string array</returns>
        public static string[] ToStringArray(this IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
            {
                return null;
            }
            string[] result = new string[CountArrayElements(ptr)];
            for (int i = 0; Marshal.ReadIntPtr(ptr, i * IntPtr.Size) != IntPtr.Zero; i++)
            {
                IntPtr pointer = Marshal.ReadIntPtr(ptr, i * IntPtr.Size);
                result[i] = Marshal.PtrToStringUni(pointer);
                Marshal.FreeCoTaskMem(pointer);
            }
            Marshal.FreeCoTaskMem(ptr);
            return result;
        }
    
        /// <summary>Convert an IntPtr to an IntPtr array</summary>
        /// <param name="ptr">The pointer to convert</param>
        /// <returns>The IntPtr array</returns>
        public static IntPtr[] ToIntPtrArray(this IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
            {
                return null;
            }
            IntPtr[] result = new IntPtr[CountArrayElements(ptr)];
            for (int i = 0; Marshal.ReadIntPtr(ptr, i * IntPtr.Size) != IntPtr.Zero; i++)
            {
                result[i] = Marshal.ReadIntPtr(ptr, i * IntPtr.Size);
            }
            Marshal.FreeCoTaskMem(ptr);
            return result;
        }
    
        /// <summary>Convert a string array to an unmanaged array of strings</summary>
        /// <param name="strings">The string array to convert</param>
        /// <returns>The pointer to the first element of the array</returns>
        public static IntPtr StringArrayToIntPtr(string[] strings)
        {
            if (strings == null)
            {
                return IntPtr.Zero;
            }
            IntPtr array = Marshal.AllocCoTaskMem(IntPtr.Size * (strings.Length + 1));
            for (int i = 0; i < strings.Length; i++)
            {
                if (strings[i] != null)
                {
                    Marshal.WriteIntPtr(array, i * IntPtr.Size, Marshal.StringToHGlobalUni(strings[i]));
                }
                else
                {
                    Marshal.WriteIntPtr(array, i * IntPtr.Size, IntPtr.Zero);
                    // Clean up and throw an exception - we can't marshall this array
                    FreeStringArray(array);
                    throw new ArgumentNullException("strings[" + i + "]");
                }
            }
            Marshal.WriteIntPtr(array, strings.Length * IntPtr.Size, IntPtr.Zero);
            return array;
        }
    
        /// <summary>Free memory allocated by StringArrayToIntPtr</summary>
        /// <param name="array">The pointer to the first element of the array</param>
        public static void FreeStringArray(IntPtr array)
        {
            if (array == IntPtr.Zero)
                return;
    
            for (int i = 0; Marshal.ReadIntPtr(array, i * IntPtr.Size) != IntPtr.Zero; i++)
            {
                Marshal.FreeHGlobal(Marshal.ReadIntPtr(array, i * IntPtr.Size));
            }
            Marshal.FreeCoTaskMem(array);
        }
    }
}
