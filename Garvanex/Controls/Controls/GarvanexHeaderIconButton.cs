/*
 * A flat, borderless, auto-sized button that swaps its Image as the mouse enters, leaves, presses
 * and releases, and as Enabled changes. Each override first updates the hover or pressed flag,
 * then calls UpdateImage, then runs the base handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Garvanex.Controls.Controls
{
    /// <summary>A flat button of a view header that shows an image per state (normal, hover, pressed, disabled), or its text.</summary>
    public class GarvanexHeaderIconButton : Button
    {
        private bool _hover;
        private bool _pressed;

        public GarvanexHeaderIconButton()
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            AutoSize = true;
        }

        public class ButtonAppearance
        {
            public Image Image { get; set; }
            public Image HoverImage { get; set; }
            public Image PressedImage { get; set; }
            public Image DisabledImage { get; set; }
        }

        public ButtonAppearance Appearance { get; } = new ButtonAppearance();

        public ImageAlignToText ImageAlignToText { get; set; }

        /// <summary>Pixels added around the image.</summary>
        public int Inflate { get; set; }

        public bool IsRounded { get; set; }

        protected override void OnMouseEnter(EventArgs e) { _hover = true; UpdateImage(); base.OnMouseEnter(e); }

        protected override void OnMouseLeave(EventArgs e) { _hover = false; UpdateImage(); base.OnMouseLeave(e); }

        protected override void OnMouseDown(MouseEventArgs e) { _pressed = true; UpdateImage(); base.OnMouseDown(e); }

        protected override void OnMouseUp(MouseEventArgs e) { _pressed = false; UpdateImage(); base.OnMouseUp(e); }

        protected override void OnEnabledChanged(EventArgs e) { UpdateImage(); base.OnEnabledChanged(e); }

        private void UpdateImage()
        {
            // Disabled wins over pressed, and pressed over hover. A state without its own image
            // falls back to Appearance.Image: for example, pressed with no PressedImage shows
            // Image.
            var image = (!Enabled ? Appearance.DisabledImage : _pressed ? Appearance.PressedImage : _hover ? Appearance.HoverImage : null) ?? Appearance.Image;
            // When even Appearance.Image is null, the button keeps its current Image. An equal
            // image is not assigned again.
            if (image != null && Image != image)
                Image = image;
        }
    }
}
