/*
 * Applies the product's look to one control: setting either the kind or the style reruns Apply
 * with both current values.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Garvanex.Controls.Helpers
{
    /// <summary>The product's look of one control: its kind and its style within the kind, applied when set.</summary>
    public class GarvanexControlProperties
    {
        private readonly Control _control;
        private ControlStyleKind _controlStyle;
        private StyleControllers.Style _style;

        public GarvanexControlProperties(Control control)
        {
            _control = control;
        }

        public ControlStyleKind ControlStyle
        {
            get { return _controlStyle; }
            set
            {
                _controlStyle = value;
                Apply();
            }
        }

        public StyleControllers.Style UiStyleConrtollerStyle
        {
            get { return _style; }
            set
            {
                _style = value;
                Apply();
            }
        }

        private void Apply()
        {
            // Apply only sets values. A kind without a case here, Default and Label included,
            // leaves padding and minimum size as they are, even as an earlier kind set them.
            switch (_controlStyle)
            {
                case ControlStyleKind.FooterPanel:
                    _control.Padding = new Padding(8);
                    break;
                case ControlStyleKind.FooterButton:
                    _control.MinimumSize = new Size(88, 28);
                    break;
                case ControlStyleKind.ProgressBar:
                    _control.MinimumSize = new Size(0, 20);
                    break;
            }
            // The fore colour is reset on every call: grey for Hint, normal control text for any
            // other style, CancelButton included.
            _control.ForeColor = _style == StyleControllers.Style.Hint ? SystemColors.GrayText : SystemColors.ControlText;
        }
    }
}
