/*
 * Hashes a string with 32-bit FNV-1a, XORing whole UTF-16 characters rather than bytes;
 * multiplication wraps modulo 2^32.
 */
using System;

namespace Jam.Utils
{
    internal static class Fnv1aHash
    {
        internal static UInt32 ComputeHash(String e)
        {
            UInt32 h = 0;
            // Null returns 0; an empty string returns the offset basis.
            if (e == null)
                return h;
            h = 2166136261;
            int o = 0;
            while (o < e.Length)
            {
                h = (e[o] ^ h) * 16777619;
                o++;
            }
            return h;
        }
    }
}
