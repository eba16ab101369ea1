using System.Windows.Forms;

namespace Garvanex.Controls.Layouts
{
    /// <summary>The product's flow layout panel: it sizes itself to its controls.</summary>
    public partial class GarvanexFlowLayoutPanel : FlowLayoutPanel
    {
        public GarvanexFlowLayoutPanel()
        {
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            WrapContents = false;
        }
    }
}
