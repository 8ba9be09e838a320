/*
 * Declares a class holding one public int field, test, set to 1.
 */
using UnityEngine;

namespace Telranex
{
    public class D
    {
        public int test = 1;
    }
}
