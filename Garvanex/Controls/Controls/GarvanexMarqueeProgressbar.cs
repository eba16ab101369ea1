/*
 * A WinForms progress bar fixed to marquee style. When Properties.ShowTitle is set, OnPaint draws
 * Text over the bar after the base painting, in ForeColor, with the font from
 * Properties.Appearance.
 */
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Utils;
using Garvanex.Controls.Helpers;

namespace Garvanex.Controls.Controls
{
    /// <summary>A progress bar that shows work of unknown length: a moving block, with its title (Text) when Properties.ShowTitle.</summary>
    public class GarvanexMarqueeProgressbar : ProgressBar
    {
        public GarvanexMarqueeProgressbar()
        {
            Style = ProgressBarStyle.Marquee;
            // The value is the animation's update interval in milliseconds.
            MarqueeAnimationSpeed = 40;
            Properties = new MarqueeProgressBarProperties();
            GarvanexControlProperties = new GarvanexControlProperties(this);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public MarqueeProgressBarProperties Properties { get; private set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GarvanexControlProperties GarvanexControlProperties { get; private set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Properties.ShowTitle)
                TextRenderer.DrawText(e.Graphics, Text, Properties.Appearance.GetFont(Font), ClientRectangle, ForeColor);
        }

        public class MarqueeProgressBarProperties : ISupportInitialize
        {
            public AppearanceObject Appearance { get; } = new AppearanceObject();

            public bool ShowTitle { get; set; }

            /// <summary>
            /// These methods are empty; they exist so designer code can call ISupportInitialize on
            /// Properties.
            /// </summary>
            public void BeginInit()
            {
            }

            public void EndInit()
            {
            }
        }
    }
}
