/*
 * Rounds both dimensions of the caller's Size in place; midpoints go away from zero by default, so
 * 0.5 becomes 1.
 */
using System;
using System.Windows;

namespace CSM.Common.Extensions
{
    public static class SizeExtensions
    {
        public static void Round(this ref Size size, MidpointRounding mode = MidpointRounding.AwayFromZero)
        {
            size.Width = Math.Round(size.Width, mode);
            size.Height = Math.Round(size.Height, mode);
        }
    }
}
