/*
 * Lays out a view's header: a bold caption label fills the space to the left of a right-docked,
 * auto-sized panel. HeaderMode shows or hides that panel and picks the caption size; Text reads
 * and writes the label.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Garvanex.Controls.UserControls
{
    /// <summary>The header of a view: its caption and, on the right, a panel for the view's command buttons.</summary>
    public class GarvanexViewHeaderControl : UserControl
    {
        public enum ViewHeaderControlMode
        {
            CaptionOnly,
            FormHeader
        }

        private readonly Label _caption = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true };
        private ViewHeaderControlMode _headerMode;

        public GarvanexViewHeaderControl()
        {
            ControlPanel = new Panel { Dock = DockStyle.Right, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            Dock = DockStyle.Top;
            Height = 44;
            Padding = new Padding(12, 4, 8, 4);
            // The Fill label is added first, so the right panel is docked before it and the label
            // takes only the space left over.
            Controls.Add(_caption);
            Controls.Add(ControlPanel);
            // The field already starts as CaptionOnly; the setter runs here to hide the panel and
            // set the caption font.
            HeaderMode = ViewHeaderControlMode.CaptionOnly;
        }

        /// <summary>Holds the header's command buttons; hidden in CaptionOnly mode.</summary>
        public Panel ControlPanel { get; }

        public ViewHeaderControlMode HeaderMode
        {
            get { return _headerMode; }
            set
            {
                _headerMode = value;
                ControlPanel.Visible = value == ViewHeaderControlMode.FormHeader;
                // FormHeader gets 13-point bold, CaptionOnly 10-point bold, in the header's own
                // font family.
                _caption.Font = new Font(Font.FontFamily, value == ViewHeaderControlMode.FormHeader ? 13f : 10f, FontStyle.Bold);
            }
        }

        /// <summary>A form header also draws a line under itself.</summary>
        public bool IsFormHeader { get; set; }

        /// <summary>
        /// Browsable and Visible let the designer show and save Text, which goes to the caption
        /// label.
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return _caption.Text; }
            set { _caption.Text = value; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // This does not depend on HeaderMode; the line is drawn on the last pixel row, Height
            // - 1.
            if (IsFormHeader)
                e.Graphics.DrawLine(SystemPens.ControlDark, 0, Height - 1, Width, Height - 1);
        }
    }
}
