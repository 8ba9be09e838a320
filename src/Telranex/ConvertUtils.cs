/*
 * Packs two ints into a long, with leftPart in the high 32 bits and rightPart in the low 32, and
 * splits it back.
 */
using UnityEngine;

namespace Telranex
{
    public static class ConvertUtils
    {
        public static void ToInts(this long value, out int leftPart, out int rightPart)
        {
            leftPart = (int)(value >> 32);
            rightPart = (int)(value & uint.MaxValue);
        }

        public static long ToLong(int leftPart, int rightPart)
        {
            // The uint cast stops a negative rightPart from sign-extending over the high half.
            return ((long)leftPart << 32) | (uint)rightPart;
        }
    }
}
