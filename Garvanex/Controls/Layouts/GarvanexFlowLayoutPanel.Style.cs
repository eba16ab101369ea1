using System.ComponentModel;
using Garvanex.Controls.Helpers;

namespace Garvanex.Controls.Layouts
{
    public partial class GarvanexFlowLayoutPanel
    {
        private GarvanexControlProperties _garvanexControlProperties;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GarvanexControlProperties GarvanexControlProperties
        {
            get { return _garvanexControlProperties ?? (_garvanexControlProperties = new GarvanexControlProperties(this)); }
        }
    }
}
