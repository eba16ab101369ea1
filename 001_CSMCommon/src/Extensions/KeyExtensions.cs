/*
 * Classifies WPF keys as digits or arrows and turns a top-row or keypad digit key into its value.
 */
using System;
using System.Windows.Input;

namespace CSM.Common.Extensions
{
    public static class KeyExtensions
    {
        public static bool IsNumeric(this Key key)
        {
            return (key >= Key.D0 && key <= Key.D9) || (key >= Key.NumPad0 && key <= Key.NumPad9);
        }

        public static bool IsHorizontalArrow(this Key key)
        {
            return key == Key.Left || key == Key.Right;
        }

        public static bool IsVerticalArrow(this Key key)
        {
            return key == Key.Up || key == Key.Down;
        }

        public static int GetNumber(this Key key)
        {
            if (!IsNumeric(key)) {
                throw new ArgumentException("Entered key is not a numeric key");
            }
            // Digit keys form contiguous enum runs, so D7 minus D0 gives 7; the keypad works the
            // same way.
            return (int) key - (int) ((key >= Key.D0 && key <= Key.D9) ? Key.D0 : Key.NumPad0);
        }
    }
}
