using System.Windows.Forms;

namespace Garvanex.Controls.Layouts
{
    /// <summary>The product's table layout panel.</summary>
    public class GarvanexTableLayoutPanel : TableLayoutPanel
    {
    }
}
