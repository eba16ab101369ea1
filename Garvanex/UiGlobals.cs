using System.Drawing;

namespace Garvanex
{
    /// <summary>
    /// Settings shared by every window of the product. It stands in the Garvanex namespace because
    /// Garvanex.Controls.UiGlobals is the namespace of the comparers, formatters and images.
    /// </summary>
    public static class UiGlobals
    {
        public const string ProductName = "Garvanex";

        /// <summary>The icon of dialogs and of the main window; the program sets it at start.</summary>
        public static Icon DefaultDialogIcon { get; set; }

        /// <summary>The formatters of Garvanex.Controls.UiGlobals, reached from code that finds this class first.</summary>
        public static class FormaterCollection
        {
            public static System.IFormatProvider EnumDisplayNameFormatter
            {
                get { return Controls.UiGlobals.FormaterCollection.EnumDisplayNameFormatter; }
            }
        }

        /// <summary>Puts the product's names in place of the [ProductName...] tokens of a text.</summary>
        public static string ToUi(string text)
        {
            return text?.Replace("[ProductNameMonitor]", ProductName + " Monitor").Replace("[ProductName]", ProductName);
        }
    }
}
