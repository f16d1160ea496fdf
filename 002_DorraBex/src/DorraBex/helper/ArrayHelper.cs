/*
 * Static array utilities: join byte values into a comma-separated string, copy a sub-range, and
 * test membership by linear scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorraBex.helper
{
    class ArrayHelper
    {
        /// <summary>
        /// The private constructor blocks instantiation, since every member is static.
        /// </summary>
        private ArrayHelper()
        {
        }

        internal static string ArrayToString(byte[] array)
        {
            // For example, bytes {1, 2, 255} become "1,2,255".
            return string.Join(",", array.Select(x => x.ToString()).ToArray());
        }

        internal static T[] CopyOfRange<T>(T[] src, int start, int end)
        {
            // end is exclusive, so start 2 and end 5 copy three elements; an end below start gives
            // a negative length and the array allocation throws.
            int len = end - start;

            // Create new array to copy data into
            T[] dest = new T[len];

            // Copy all elements till length
            Array.Copy(src, start, dest, 0, len);

            return dest;
        }

        internal static bool Contains<T>(T[] array, T value)
        {
            foreach (var item in array)
            {
                if (EqualityComparer<T>.Default.Equals(item, value))
                {
                    return true;
                }
            }

            return false;
        }


    }
}
