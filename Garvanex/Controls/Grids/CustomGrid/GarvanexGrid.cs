using System.Collections;
using System.Drawing;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace Garvanex.Controls.Grids.CustomGrid
{
    /// <summary>A grid column of the product's grids; SortComparer orders its values when the column sorts.</summary>
    public class GarvanexGridColumn : GridColumn
    {
        public IComparer SortComparer { get; set; }
    }

    /// <summary>The grid view of the product's grids: rows are at least MinRowHeight high.</summary>
    public class GarvanexGridView : GridView
    {
        public Color HotTrackBackColor { get; set; }

        public int MinRowHeight { get; set; }

        protected override int CalcRowHeight(Font font)
        {
            return System.Math.Max(MinRowHeight, base.CalcRowHeight(font));
        }
    }
}
