using System.Drawing;
using System.Windows.Forms;

namespace Garvanex.Controls.UserControls
{
    /// <summary>The footer of a view: a panel for the view's buttons, under a line.</summary>
    public class GarvanexViewFooterControl : UserControl
    {
        public GarvanexViewFooterControl()
        {
            Panel = new Panel { Dock = DockStyle.Fill };
            Dock = DockStyle.Bottom;
            Padding = new Padding(0, 1, 0, 0);
            Controls.Add(Panel);
        }

        public Panel Panel { get; private set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawLine(SystemPens.ControlDark, 0, 0, Width, 0);
        }
    }
}
