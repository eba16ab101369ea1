/*
 * Rounds a Rect's position and size in place through a ref extension, so the caller's variable
 * changes; with the default mode, 2.5 becomes 3.
 */
using System;
using System.Windows;

namespace CSM.Common.Extensions
{
    public static class RectExtensions
    {
        public static void Round(this ref Rect rect, MidpointRounding mode = MidpointRounding.AwayFromZero)
        {
            rect.X = Math.Round(rect.X, mode);
            rect.Y = Math.Round(rect.Y, mode);
            rect.Width = Math.Round(rect.Width, mode);
            rect.Height = Math.Round(rect.Height, mode);
        }
    }
}
