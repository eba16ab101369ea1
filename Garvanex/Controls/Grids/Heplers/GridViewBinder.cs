using System;
using System.Globalization;
using DevExpress.Utils;
using DevExpress.XtraGrid.Views.Grid;

namespace Garvanex.Controls.Grids.Heplers
{
    /// <summary>Adds the columns a GridColumnBinder makes to a grid view; AddColumn returns the binder for the next.</summary>
    public class GridViewBinder
    {
        private readonly GridView _gridView;
        private readonly GridColumnBinder _columnBinder = new GridColumnBinder();

        public GridViewBinder(GridView gridView)
        {
            _gridView = gridView;
        }

        public GridViewBinder AddColumn<TItem, TValue>(Func<GridColumnBinder, ColumnBinder<TItem, TValue>> create)
        {
            _gridView.Columns.Add(create(_columnBinder).GridColumn);
            return this;
        }
    }

    /// <summary>The product's usual settings of a grid view; each returns the view for the next.</summary>
    public static class GridViewExtensions
    {
        /// <summary>No grouping, filtering, menus or row indicator; horizontal lines only.</summary>
        public static GridView DefaultUi(this GridView view)
        {
            view.OptionsView.ShowGroupPanel = false;
            view.OptionsView.ShowIndicator = false;
            view.OptionsView.ShowVerticalLines = DefaultBoolean.False;
            view.OptionsView.ShowHorizontalLines = DefaultBoolean.True;
            view.OptionsCustomization.AllowGroup = false;
            view.OptionsCustomization.AllowFilter = false;
            view.OptionsMenu.EnableFooterMenu = false;
            view.OptionsMenu.EnableGroupPanelMenu = false;
            return view;
        }

        public static GridView SingleSelect(this GridView view)
        {
            view.OptionsSelection.MultiSelect = false;
            return view;
        }

        /// <summary>The grid edits nothing by itself; the view's own handlers change the rows.</summary>
        public static GridView Readonly(this GridView view)
        {
            view.OptionsBehavior.Editable = false;
            view.OptionsBehavior.ReadOnly = true;
            return view;
        }

        public static GridView CapitalizeColumnCaptions(this GridView view)
        {
            foreach (var column in view.Columns)
                column.Caption = column.Caption?.ToUpper(CultureInfo.CurrentCulture);
            return view;
        }

        public static GridView ColumnAutoWidth(this GridView view, bool value)
        {
            view.OptionsView.ColumnAutoWidth = value;
            return view;
        }
    }
}
