using System.Windows.Forms;
using DevExpress.XtraGrid;
using Garvanex.Controls.Controls;
using Garvanex.Controls.Grids.CustomGrid;
using Garvanex.Controls.Grids.Heplers;
using Garvanex.Controls.UserControls;

namespace Garvanex.Views.Grids
{
    /// <summary>
    /// A view that shows the rows of its view model (its Items list) in a grid, under a caption
    /// header. Derived views add their columns through GridViewBinder.
    /// </summary>
    public class TableView : GarvanexXtraView
    {
        protected GridControl _grid;
        protected GarvanexGridView _gridView;
        protected GarvanexViewHeaderControl _header;

        public TableView()
        {
            _header = new GarvanexViewHeaderControl { Name = "_header" };
            _gridView = new GarvanexGridView();
            _grid = new GridControl { Name = "_grid", Dock = DockStyle.Fill, MainView = _gridView };
            Controls.Add(_grid);
            Controls.Add(_header);
            GridViewBinder = new GridViewBinder(_gridView);
        }

        protected GridViewBinder GridViewBinder { get; private set; }

        protected override void BindViewModel()
        {
            _grid.DataSource = ViewModel.GetType().GetProperty("Items")?.GetValue(ViewModel);
        }

        protected override void UnbindViewModel()
        {
            _grid.DataSource = null;
        }
    }
}
