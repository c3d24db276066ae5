/*
 * Packs an integer grid coordinate into one ulong and unpacks it again. Each signed component is
 * folded to an unsigned value, with non-negatives becoming evens and negatives becoming odds, and
 * the pair is then combined with the Cantor pairing function, which FromCantorID inverts.
 */
using System;
using Jotunn.Managers;
using UnityEngine;

namespace Bravetix.Lib;

internal static class MathLib
{
    public static ulong GetCantorID(Vector2i v) => GetCantorID(v.x, v.y);

    public static ulong GetCantorID(int x, int y)
    {
        // Example: x=1 and y=-1 fold to 2 and 1, giving (3*4/2)+1 = 7.
        static ulong ToUnsigned(int n) => n >= 0 ? 2ul * (ulong)n : unchecked((ulong)n * (ulong.MaxValue - 1) - 1);
        var ux = ToUnsigned(x);
        var uy = ToUnsigned(y);
        return ((ux + uy) * (ux + uy + 1) / 2) + uy;
    }

    public static Vector2i FromCantorID(ulong id)
    {
        static int FromUnsigned(uint n) => n % 2 == 0 ? (int)(n / 2) : (int)((long)(n + 1) / -2);
        var w = (ulong)Math.Floor((Math.Sqrt((8 * id) + 1) - 1) / 2);
        var t = (w * w + w) / 2;
        var unsignedY = (uint)(id - t);
        var x = FromUnsigned(unchecked((uint)(w - unsignedY)));
        var y = FromUnsigned(unsignedY);
        return new Vector2i(x, y);
    }
}
