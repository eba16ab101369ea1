/*
 * A DevExpress PanelControl that, after its base painting, draws ContentImage at a position
 * computed from ContentImageAlignment and ContentImageOffset. Nothing is drawn while ContentImage
 * is null.
 */
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Garvanex.Controls.Controls
{
    /// <summary>A panel that can draw an image behind its content, aligned and offset.</summary>
    public class GarvanexPanel : PanelControl
    {
        public Image ContentImage { get; set; }

        public ContentAlignment ContentImageAlignment { get; set; }

        public Point ContentImageOffset { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (ContentImage == null)
                return;
            // 0x444 masks the three Right alignments and 0x222 the three Center ones. A right
            // image is offset in from the right edge: Width 200, image 50, X 10 gives left 140.
            // Centering ignores the offset.
            var left = ((int)ContentImageAlignment & 0x444) != 0 ? Width - ContentImage.Width - ContentImageOffset.X
                : ((int)ContentImageAlignment & 0x222) != 0 ? (Width - ContentImage.Width) / 2 : ContentImageOffset.X;
            // The alignment values grow by row, top to middle to bottom, so comparisons pick the
            // row. The Y offset counts from the bottom edge for bottom rows and from the top for
            // top rows.
            var top = ContentImageAlignment >= ContentAlignment.BottomLeft ? Height - ContentImage.Height - ContentImageOffset.Y
                : ContentImageAlignment >= ContentAlignment.MiddleLeft ? (Height - ContentImage.Height) / 2 : ContentImageOffset.Y;
            e.Graphics.DrawImage(ContentImage, left, top);
        }
    }
}
