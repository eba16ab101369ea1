/*
 * A WinForms Button that creates a GarvanexControlProperties for itself on construction.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Garvanex.Controls.Helpers;

namespace Garvanex.Controls.Controls
{
    /// <summary>The product's push button, styled through GarvanexControlProperties.</summary>
    public class GarvanexSimpleButton : Button
    {
        public GarvanexSimpleButton()
        {
            GarvanexControlProperties = new GarvanexControlProperties(this);
        }

        /// <summary>
        /// Content serialization makes the designer store the nested settings in this instance
        /// instead of replacing it.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GarvanexControlProperties GarvanexControlProperties { get; private set; }
    }
}
