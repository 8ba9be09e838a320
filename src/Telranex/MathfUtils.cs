/*
 * Computes a greatest common divisor with Euclid's remainder loop.
 */
using UnityEngine;

namespace Telranex
{
    public static class MathfUtils
    {
        /// <summary>
        /// Returns the greatest common divisor of A, B
        /// </summary>
        public static int GreatestCommonDivisor(int a, int b)
        {
            while (b != 0)
                b = a % (a = b); // инвариант цикла: НОД(a, b) не изменяется
            return a < 0 ? -a : a;
        }
    }
}
