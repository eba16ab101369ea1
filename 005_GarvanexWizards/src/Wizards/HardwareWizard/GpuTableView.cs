/*
 * Shows a grid of GpuTableItem rows whose visible columns, cell editors, display text, cell looks
 * and click handling all depend on a TableMode. The constructor builds five columns and tags each
 * one except the name column with the modes it belongs to. UpdateColumns runs from the constructor
 * and from the Mode setter, and shows a tagged column only when its tag contains the current mode.
 * The view itself stays read-only, so the two check columns are toggled by the click handler,
 * which flips the item's request flags and calls Update. The draw handler shows some checkboxes as
 * disabled according to the mode and the item's state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq.Expressions;
using System.Windows.Forms;
using Garvanex.Controls.Grids.CustomGrid;
using Garvanex.Controls.Grids.Heplers;
using Garvanex.Controls.UiGlobals.ImageManagement;
using Garvanex.Infrastructure.Bindings;
using Garvanex.Infrastructure.Utililities;
using Garvanex.Wizards.Properties;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace Garvanex.Wizards.Wizards.HardwareWizard
{
    public class GpuTableView : Garvanex.Views.Grids.TableView
    {
        /// <summary>
        /// Each value is a single bit, so a column tag can combine several modes; the handlers
        /// compare Mode with single values, so a combined Mode matches none of those checks.
        /// </summary>
        [Flags]
        public enum TableMode
        {
            /// <summary>
            /// HasFlag(None) is true for any tag, so in this mode UpdateColumns shows every tagged
            /// column; this is the state after construction, because _mode starts at its default.
            /// </summary>
            None = 0,
            View = 1,
            Status = 2,
            Test = 4,
            TestProgress = 8
        }

        /// <summary>
        /// Property names are taken from expressions and compared with GridColumn.FieldName in the
        /// handlers to tell which column an event concerns.
        /// </summary>
        private static readonly string _decodingColum = ReflectionHelpers.GetPropertyName<GpuTableItem, bool>(x => x.IsDecoding);
        private static readonly string _testColumn = ReflectionHelpers.GetPropertyName<GpuTableItem, bool>(x => x.IsTesting);
        private static readonly string _testProgressColumn = ReflectionHelpers.GetPropertyName<GpuTableItem, int>(x => x.TestProgress);

        /// <summary>
        /// Created once and handed out per cell by the CustomRowCellEdit handler for the progress
        /// column.
        /// </summary>
        private RepositoryItem _textEdit;
        private RepositoryItem _progressEdit;

        private TableMode _mode;

        private IContainer components = null;

        public GpuTableView()
        {
            _textEdit = GridColumnBinder.CreateColumnEdit(GridColumnType.Text);
            _progressEdit = GridColumnBinder.CreateColumnEdit(GridColumnType.ProgressBar);

            InitializeComponent();
            _gridView.DefaultUi();
            // Columns are added in display order: name, status, progress, decode check, test
            // check. The progress column reuses the status caption but is tagged only
            // TestProgress, while the status column lacks that flag, so the two never show
            // together. The check columns clear ReadOnly on the column, yet the view is made
            // read-only below, so toggling happens in the click handler.
            GridViewBinder.AddColumn(c => c.NewColumn<GpuTableItem, string>(Resources.Table_GPU_Column, 200, 
                x => x.Name).CompareWith<string>(Garvanex.Controls.UiGlobals.Comparers.DefaultStringComparer).Readonly().Sort(false))
                .AddColumn(c => c.NewTextColumn<GpuTableItem, GpuStatus>(Resources.Table_Status_Column, 100, 
                x => x.Status).FormatWith(Garvanex.Controls.UiGlobals.FormaterCollection.EnumDisplayNameFormatter).
                CompareWith(Garvanex.Controls.UiGlobals.Comparers.DefaultStringComparer).AlignText().Readonly().Sort(false).Do(x => x.GridColumn.Tag = 
                TableMode.View | TableMode.Status | TableMode.Test))
                .AddColumn(c => c.NewColumn<GpuTableItem, int>(GridColumnType.ProgressBar, Resources.Table_Status_Column, 100,
                x => x.TestProgress).Sort(false).Do(x => x.GridColumn.Tag=TableMode.TestProgress))
                .AddColumn(c => c.NewColumn<GpuTableItem, bool>(GridColumnType.Check, Resources.Table_Decode_Column, 100, 
                x => x.IsDecoding).Do(x=> x.GridColumn.OptionsColumn.ReadOnly = false).Sort(false).Do(x => x.GridColumn.Tag = 
                TableMode.View|TableMode.Status))
                .AddColumn(c => c.NewColumn<GpuTableItem, bool>(GridColumnType.Check, Resources.Table_Test_Column, 100,
                x => x.IsTesting).Do(x => x.GridColumn.OptionsColumn.ReadOnly = false).Sort(false).Do(x => x.GridColumn.Tag =
                TableMode.Test|TableMode.TestProgress));

            _gridView.SingleSelect().Readonly().CapitalizeColumnCaptions().ColumnAutoWidth(true);
            _gridView.RowCellClick += _gridView_RowCellClick;
            _gridView.CustomDrawCell += _gridView_CustomDrawCell;
            _gridView.CustomColumnDisplayText += _gridView_CustomColumnDisplayText;
            _gridView.CustomRowCellEdit += _gridView_CustomRowCellEdit;
            // Widths are refitted now, and again whenever the data source resets or a view model
            // is bound, because content width changes with the rows.
            _gridView.BestFitColumns();
            _gridView.DataManagerReset += (sender, e) => _gridView.BestFitColumns();
            ViewModelBound += (sender, e) => _gridView.BestFitColumns();

            UpdateColumns();
        }

        /// <summary>
        /// For the int TestProgress column, a progress bar is used only while the item's TestStatus
        /// is Testing; otherwise a text editor lets the display-text handler's text appear.
        /// </summary>
        private void _gridView_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            var item = _gridView.GetRow(e.RowHandle) as GpuTableItem;
            if (item == null)
                return;

            if (e.Column.FieldName == _testProgressColumn)
            {
                e.RepositoryItem = item.TestStatus == GpuStatus.Testing ? _progressEdit : _textEdit;
            }
        }

        private void _gridView_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            // The event carries a data-source index rather than a row handle, so it is converted
            // first; if no GpuTableItem is found, the default text is kept.
            var rowHandle = _gridView.GetRowHandle(e.ListSourceRowIndex);
            var item = _gridView.GetRow(rowHandle) as GpuTableItem;
            if (item == null)
                return;

            if (e.Column.FieldName == _testProgressColumn)
            {
                // Only in TestProgress mode is the number replaced by StatusText, with null shown
                // as empty text.
                if (_mode == TableMode.TestProgress)
                {
                    e.DisplayText = item.StatusText ?? "";
                }
            }

        }

        public TableMode Mode
        {
            get { return _mode; }
            set
            {
                // SetField returns false when the value is unchanged, so setting the same mode
                // does no column work.
                if (!PropertyChangedNotifier.SetField(ref _mode, value)) return;
                UpdateColumns();
            }
        }

        private void UpdateColumns()
        {
            // Every column in the view must be a GarvanexGridColumn, or the cast in this loop
            // throws.
            foreach (GarvanexGridColumn col in _gridView.Columns)
            {
                if (col.Tag != null)
                {
                    var tag = (TableMode)col.Tag;
                    // Example: Mode Test (4) shows status (tag 7) and test (tag 12) and hides
                    // progress (8) and decode (3); Mode TestProgress (8) shows progress and test
                    // instead.
                    col.Visible = tag.HasFlag(_mode);
                }
            }
        }

        private void _gridView_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
        {
            var item = _gridView.GetRow(e.RowHandle) as GpuTableItem;
            if (item == null)
                return;

            if (e.Column.FieldName == _decodingColum)
            {
                // If we can't decode or the table is not editable
                if (!item.CanDecode || Mode == TableMode.View)
                {
                    // The cell's check-edit view info is forced to Disabled and recalculated with
                    // this Graphics; e.Handled is not set, so the grid's own drawing uses the
                    // changed state.
                    var view = (GridView)sender;
                    GridViewInfo info = (GridViewInfo)view.GetViewInfo();
                    GridCellInfo gridCell = info.GetGridCellInfo(e.RowHandle, e.Column);
                    CheckEditViewInfo cellInfo = (CheckEditViewInfo)gridCell.ViewInfo;
                    cellInfo.AllowOverridedState = true;
                    cellInfo.OverridedState = ObjectState.Disabled;
                    cellInfo.CalcViewInfo(e.Graphics);
                }
            }
            else if (e.Column.FieldName == _testColumn)
            {
                // These conditions match the test-column refusals in the click handler: the wrong
                // mode, CanTest false, or forced testing.
                if (_mode == TableMode.TestProgress || !item.CanTest||item.IsForceTesting)
                {
                    var view = (GridView)sender;
                    GridViewInfo info = (GridViewInfo)view.GetViewInfo();
                    GridCellInfo gridCell = info.GetGridCellInfo(e.RowHandle, e.Column);
                    CheckEditViewInfo cellInfo = (CheckEditViewInfo)gridCell.ViewInfo;
                    cellInfo.AllowOverridedState = true;
                    cellInfo.OverridedState = ObjectState.Disabled;
                    cellInfo.CalcViewInfo(e.Graphics);
                }
            }
            
        }

        /// <summary>
        /// Check cells never enter edit mode in the read-only view, so this handler flips
        /// IsDecodingRequested or IsTestRequested itself, not the bound IsDecoding or IsTesting,
        /// and then calls item.Update.
        /// </summary>
        private void _gridView_RowCellClick(object sender, RowCellClickEventArgs e)
        {
            if (Mode == TableMode.View)
                return;

            if (e.Column.FieldName == _decodingColum)
            {
                // Decode can be toggled only when Mode is exactly Status; None or a combined mode
                // returns here.
                if (Mode != TableMode.Status)
                    return;

                var view = (GridView)sender;
                var hitInfo = view.CalcHitInfo(e.Location);
                var info = (GridViewInfo)view.GetViewInfo();
                var gridCell = info.GetGridCellInfo(hitInfo.RowHandle, hitInfo.Column);
                // The hit cell must hold a check editor's view info, otherwise the click does
                // nothing.
                if (!(gridCell.ViewInfo is CheckEditViewInfo cellInfo))
                    return;

                var item = _gridView.GetRow(e.RowHandle) as GpuTableItem;
                if (item == null)
                    return;

                if (!item.CanDecode)
                    return;

                // Each accepted click flips the request, so a second click restores it.
                item.IsDecodingRequested = !item.IsDecodingRequested;
                item.Update();
            }
            else if (e.Column.FieldName == _testColumn)
            {
                // Test requests can be toggled only when Mode is exactly Test; in TestProgress the
                // checkbox is drawn disabled and the click is ignored here.
                if (Mode != TableMode.Test)
                    return;

                var view = (GridView)sender;
                var hitInfo = view.CalcHitInfo(e.Location);
                var info = (GridViewInfo)view.GetViewInfo();
                var gridCell = info.GetGridCellInfo(hitInfo.RowHandle, hitInfo.Column);
                if (!(gridCell.ViewInfo is CheckEditViewInfo cellInfo))
                    return;

                var item = _gridView.GetRow(e.RowHandle) as GpuTableItem;
                if (item == null)
                    return;

                if (!item.CanTest)
                    return;

                // A forced test cannot be switched off by a click, which matches its disabled look
                // in the draw handler.
                if (item.IsForceTesting)
                    return;

                item.IsTestRequested = !item.IsTestRequested;
                item.Update();
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The designer container is disposed only on an explicit dispose, and the base class
            // is disposed afterwards in both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GpuTableView));
            ((System.ComponentModel.ISupportInitialize)(this._grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._gridView)).BeginInit();
            this.SuspendLayout();
            // 
            // _grid
            // 
            resources.ApplyResources(this._grid, "_grid");
            // 
            // _gridView
            // 
            this._gridView.Appearance.FocusedRow.BackColor = ((System.Drawing.Color)(resources.GetObject("_gridView.Appearance.FocusedRow.BackColor")));
            this._gridView.Appearance.FocusedRow.Options.UseBackColor = true;
            this._gridView.Appearance.HeaderPanel.Font = ((System.Drawing.Font)(resources.GetObject("_gridView.Appearance.HeaderPanel.Font")));
            this._gridView.Appearance.HeaderPanel.ForeColor = ((System.Drawing.Color)(resources.GetObject("_gridView.Appearance.HeaderPanel.ForeColor")));
            this._gridView.Appearance.HeaderPanel.Options.UseFont = true;
            this._gridView.Appearance.HeaderPanel.Options.UseForeColor = true;
            this._gridView.Appearance.HideSelectionRow.BackColor = ((System.Drawing.Color)(resources.GetObject("_gridView.Appearance.HideSelectionRow.BackColor")));
            this._gridView.Appearance.HideSelectionRow.Options.UseBackColor = true;
            this._gridView.Appearance.Row.Font = ((System.Drawing.Font)(resources.GetObject("_gridView.Appearance.Row.Font")));
            this._gridView.Appearance.Row.Options.UseFont = true;
            this._gridView.Appearance.SelectedRow.BackColor = ((System.Drawing.Color)(resources.GetObject("_gridView.Appearance.SelectedRow.BackColor")));
            this._gridView.Appearance.SelectedRow.Options.UseBackColor = true;
            this._gridView.HotTrackBackColor = System.Drawing.Color.Empty;
            this._gridView.MinRowHeight = 0;
            this._gridView.OptionsBehavior.Editable = false;
            this._gridView.OptionsBehavior.ReadOnly = true;
            this._gridView.OptionsCustomization.AllowColumnMoving = false;
            this._gridView.OptionsCustomization.AllowFilter = false;
            this._gridView.OptionsCustomization.AllowGroup = false;
            this._gridView.OptionsCustomization.AllowQuickHideColumns = false;
            this._gridView.OptionsDetail.EnableMasterViewMode = false;
            this._gridView.OptionsFilter.AllowFilterEditor = false;
            this._gridView.OptionsFind.AllowFindPanel = false;
            this._gridView.OptionsMenu.EnableFooterMenu = false;
            this._gridView.OptionsMenu.EnableGroupPanelMenu = false;
            this._gridView.OptionsMenu.ShowSplitItem = false;
            this._gridView.OptionsNavigation.UseTabKey = false;
            this._gridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this._gridView.OptionsSelection.EnableAppearanceHideSelection = false;
            this._gridView.OptionsView.ShowGroupExpandCollapseButtons = false;
            this._gridView.OptionsView.ShowGroupPanel = false;
            this._gridView.OptionsView.ShowHorizontalLines = DevExpress.Utils.DefaultBoolean.True;
            this._gridView.OptionsView.ShowIndicator = false;
            this._gridView.OptionsView.ShowVerticalLines = DevExpress.Utils.DefaultBoolean.True;
            // 
            // _header
            // 
            resources.ApplyResources(this._header, "_header");
            // 
            // RestorePointsTableView
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "RestorePointsTableView";
            ((System.ComponentModel.ISupportInitialize)(this._grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._gridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
