/*
 * A WinForms Label that creates a GarvanexControlProperties for itself on construction.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Garvanex.Controls.Helpers;

namespace Garvanex.Controls.Controls
{
    /// <summary>The product's label, styled through GarvanexControlProperties.</summary>
    public class GarvanexLabel : Label
    {
        public GarvanexLabel()
        {
            GarvanexControlProperties = new GarvanexControlProperties(this);
        }

        /// <summary>
        /// Content serialization makes the designer write the nested settings into this instance;
        /// the setter is private.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GarvanexControlProperties GarvanexControlProperties { get; private set; }
    }
}
