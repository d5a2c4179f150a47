/*
 * Holds small helpers; SetA can assign color.a and return it because Color is a struct copied in,
 * leaving the caller's value unchanged.
 */
using System;
using UnityEngine;

namespace org.ElvoMex.Core.Utils
{
    public static class StaticUtils
    {
        public static int IndexOf<T>(T[] array, T value)
        {
            return Array.IndexOf(array, value);
        }

        public static Color SetA(this Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }
    }
}
