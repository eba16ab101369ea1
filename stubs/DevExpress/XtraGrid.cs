// Stand-in for DevExpress.XtraGrid (GridControl, GridView, GridColumn and their events) of the
// DevExpress WinForms suite, which no registry serves: a small owner-drawn WinForms grid with only
// the members the Garvanex views call. It shows the rows of its data source (refreshed on the
// list's change events), paints each cell through its in-place editor (text, check box, progress
// bar), raises the custom-draw, display-text, cell-editor and cell-click events, toggles check
// cells of editable columns, keeps a focused row and scrolls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid
{
	public class GridControl : Control, ISupportInitialize
	{
		readonly VScrollBar _scroll = new VScrollBar { Dock = DockStyle.Right, Visible = false, Minimum = 0 };
		object _dataSource;
		GridView _mainView;

		public GridControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
			BackColor = SystemColors.Window;
			_scroll.ValueChanged += (s, e) => Invalidate();
			Controls.Add(_scroll);
		}

		public GridView MainView
		{
			get { return _mainView; }
			set
			{
				_mainView = value;
				_mainView.GridControl = this;
				_mainView.SetDataSource(_dataSource);
			}
		}

		public object DataSource
		{
			get { return _dataSource; }
			set
			{
				_dataSource = value;
				_mainView?.SetDataSource(value);
				Invalidate();
			}
		}

		internal int TopRowIndex
		{
			get { return _scroll.Visible ? _scroll.Value : 0; }
		}

		internal int DataWidth
		{
			get { return ClientSize.Width - (_scroll.Visible ? _scroll.Width : 0); }
		}

		public void BeginInit() { }

		public void EndInit() { }

		internal void UpdateScroll(int rowCount, int visibleRows)
		{
			var visible = rowCount > visibleRows;
			if (_scroll.Visible != visible)
				_scroll.Visible = visible;
			if (!visible)
				return;
			_scroll.LargeChange = Math.Max(1, visibleRows);
			_scroll.Maximum = rowCount - 1;
			if (_scroll.Value > rowCount - visibleRows)
				_scroll.Value = Math.Max(0, rowCount - visibleRows);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			_mainView?.Draw(e.Graphics);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			_mainView?.OnMouseDown(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			if (_scroll.Visible)
				_scroll.Value = Math.Max(0, Math.Min(_scroll.Maximum - _scroll.LargeChange + 1, _scroll.Value - Math.Sign(e.Delta) * 3));
		}
	}
}

namespace DevExpress.XtraGrid.Columns
{
	public class OptionsColumn
	{
		public bool ReadOnly { get; set; }
		/// <summary>
		/// AllowSort is stored but read by nothing, since this grid never sorts; the DevExpress
		/// grid sorts by a column when its header is clicked, unless sorting is turned off.
		/// </summary>
		public DefaultBoolean AllowSort { get; set; }
	}

	public class FormatInfo
	{
		public IFormatProvider Format { get; set; }
	}

	public class GridColumn : Component
	{
		bool _visible = true;
		int _width = 75;
		string _caption;

		public GridView View { get; internal set; }
		public string FieldName { get; set; }
		public object Tag { get; set; }
		public string Caption { get { return _caption ?? FieldName; } set { _caption = value; View?.LayoutChanged(); } }
		public bool Visible { get { return _visible; } set { _visible = value; View?.LayoutChanged(); } }
		public int Width { get { return _width; } set { _width = Math.Max(1, value); View?.LayoutChanged(); } }
		public RepositoryItem ColumnEdit { get; set; }
		public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
		public FormatInfo DisplayFormat { get; } = new FormatInfo();
		public AppearanceObject AppearanceCell { get; } = new AppearanceObject();
		public AppearanceObject AppearanceHeader { get; } = new AppearanceObject();
	}

	public class GridColumnCollection : Collection<GridColumn>
	{
		readonly GridView _view;

		internal GridColumnCollection(GridView view)
		{
			_view = view;
		}

		public GridColumn this[string fieldName]
		{
			get { return this.FirstOrDefault(x => x.FieldName == fieldName); }
		}

		protected override void InsertItem(int index, GridColumn item)
		{
			item.View = _view;
			base.InsertItem(index, item);
			_view.LayoutChanged();
		}

		protected override void RemoveItem(int index)
		{
			this[index].View = null;
			base.RemoveItem(index);
			_view.LayoutChanged();
		}
	}
}

namespace DevExpress.XtraGrid.Views.Base
{
	public class CustomRowCellEditEventArgs : EventArgs
	{
		public CustomRowCellEditEventArgs(int rowHandle, GridColumn column, RepositoryItem repositoryItem)
		{
			RowHandle = rowHandle;
			Column = column;
			RepositoryItem = repositoryItem;
		}

		public int RowHandle { get; }
		public GridColumn Column { get; }
		public RepositoryItem RepositoryItem { get; set; }
	}

	public class CustomColumnDisplayTextEventArgs : EventArgs
	{
		public CustomColumnDisplayTextEventArgs(GridColumn column, int listSourceRowIndex, string displayText)
		{
			Column = column;
			ListSourceRowIndex = listSourceRowIndex;
			DisplayText = displayText;
		}

		public GridColumn Column { get; }
		public int ListSourceRowIndex { get; }
		public string DisplayText { get; set; }
	}

	public class RowCellCustomDrawEventArgs : EventArgs
	{
		public RowCellCustomDrawEventArgs(Graphics graphics, int rowHandle, GridColumn column)
		{
			Graphics = graphics;
			RowHandle = rowHandle;
			Column = column;
		}

		public Graphics Graphics { get; }
		public int RowHandle { get; }
		public GridColumn Column { get; }
	}
}

namespace DevExpress.XtraGrid.Views.Grid
{
	public class RowCellClickEventArgs : MouseEventArgs
	{
		public RowCellClickEventArgs(MouseEventArgs e, int rowHandle, GridColumn column)
			: base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
		{
			RowHandle = rowHandle;
			Column = column;
		}

		public int RowHandle { get; }
		public GridColumn Column { get; }
	}

	public class GridHitInfo
	{
		public int RowHandle { get; internal set; } = GridView.InvalidRowHandle;
		public GridColumn Column { get; internal set; }
		public bool InRow { get { return RowHandle != GridView.InvalidRowHandle; } }
		public bool InRowCell { get { return InRow && Column != null; } }
	}

	public class GridViewAppearances
	{
		public AppearanceObject FocusedRow { get; } = new AppearanceObject();
		public AppearanceObject HeaderPanel { get; } = new AppearanceObject();
		public AppearanceObject HideSelectionRow { get; } = new AppearanceObject();
		public AppearanceObject Row { get; } = new AppearanceObject();
		public AppearanceObject SelectedRow { get; } = new AppearanceObject();
	}

	public class GridOptionsBehavior { public bool Editable { get; set; } = true; public bool ReadOnly { get; set; } }
	/// <summary>
	/// Apart from ColumnAutoWidth, the two line settings and the Editable and ReadOnly flags, these
	/// options are only stored: this stub has no group panel, filtering, find panel, menus, column
	/// moving, row indicator, tab navigation or multi-select, whereas the DevExpress grid honours
	/// each of these options.
	/// </summary>
	public class GridOptionsCustomization { public bool AllowColumnMoving { get; set; } = true; public bool AllowFilter { get; set; } = true; public bool AllowGroup { get; set; } = true; public bool AllowQuickHideColumns { get; set; } = true; }
	public class GridOptionsDetail { public bool EnableMasterViewMode { get; set; } = true; }
	public class GridOptionsFilter { public bool AllowFilterEditor { get; set; } = true; }
	public class GridOptionsFind { public bool AllowFindPanel { get; set; } = true; }
	public class GridOptionsMenu { public bool EnableFooterMenu { get; set; } = true; public bool EnableGroupPanelMenu { get; set; } = true; public bool ShowSplitItem { get; set; } = true; }
	public class GridOptionsNavigation { public bool UseTabKey { get; set; } = true; }
	public class GridOptionsSelection { public bool EnableAppearanceFocusedCell { get; set; } = true; public bool EnableAppearanceHideSelection { get; set; } = true; public bool MultiSelect { get; set; } }
	public class GridOptionsView
	{
		public bool ShowGroupExpandCollapseButtons { get; set; } = true;
		public bool ShowGroupPanel { get; set; } = true;
		public bool ShowIndicator { get; set; } = true;
		public bool ColumnAutoWidth { get; set; } = true;
		public DefaultBoolean ShowHorizontalLines { get; set; }
		public DefaultBoolean ShowVerticalLines { get; set; }
	}

	public class GridView : Component, ISupportInitialize
	{
		public const int InvalidRowHandle = int.MinValue;

		static readonly RepositoryItem DefaultTextEdit = new RepositoryItemTextEdit();
		static readonly RepositoryItem DefaultCheckEdit = new RepositoryItemCheckEdit();

		GridViewInfo _viewInfo;
		IList _list;
		int _focusedRowHandle = InvalidRowHandle;

		public GridView()
		{
			Columns = new GridColumnCollection(this);
			_viewInfo = new GridViewInfo(this);
		}

		public GridControl GridControl { get; internal set; }
		public GridColumnCollection Columns { get; }
		public GridViewAppearances Appearance { get; } = new GridViewAppearances();
		public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();
		public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();
		public GridOptionsDetail OptionsDetail { get; } = new GridOptionsDetail();
		public GridOptionsFilter OptionsFilter { get; } = new GridOptionsFilter();
		public GridOptionsFind OptionsFind { get; } = new GridOptionsFind();
		public GridOptionsMenu OptionsMenu { get; } = new GridOptionsMenu();
		public GridOptionsNavigation OptionsNavigation { get; } = new GridOptionsNavigation();
		public GridOptionsSelection OptionsSelection { get; } = new GridOptionsSelection();
		public GridOptionsView OptionsView { get; } = new GridOptionsView();

		public int RowCount
		{
			get { return _list == null ? 0 : _list.Count; }
		}

		public int FocusedRowHandle
		{
			get { return _focusedRowHandle; }
			set
			{
				if (_focusedRowHandle == value)
					return;
				_focusedRowHandle = value;
				LayoutChanged();
			}
		}

		public event EventHandler<RowCellClickEventArgs> RowCellClick;
		public event EventHandler<RowCellCustomDrawEventArgs> CustomDrawCell;
		public event EventHandler<CustomColumnDisplayTextEventArgs> CustomColumnDisplayText;
		public event EventHandler<CustomRowCellEditEventArgs> CustomRowCellEdit;
		public event EventHandler DataManagerReset;

		public void BeginInit() { }

		public void EndInit() { }

		public object GetRow(int rowHandle)
		{
			return _list != null && rowHandle >= 0 && rowHandle < _list.Count ? _list[rowHandle] : null;
		}

		/// <summary>
		/// A row handle here is just the list index, because nothing is sorted, grouped or
		/// filtered; in DevExpress the handle follows the view's order and can differ from the list
		/// source index.
		/// </summary>
		public int GetRowHandle(int listSourceRowIndex)
		{
			return listSourceRowIndex;
		}

		public object GetRowCellValue(int rowHandle, GridColumn column)
		{
			var row = GetRow(rowHandle);
			return row == null ? null : TypeDescriptor.GetProperties(row)[column.FieldName]?.GetValue(row);
		}

		public void SetRowCellValue(int rowHandle, GridColumn column, object value)
		{
			var row = GetRow(rowHandle);
			if (row != null)
				TypeDescriptor.GetProperties(row)[column.FieldName]?.SetValue(row, value);
			LayoutChanged();
		}

		public string GetRowCellDisplayText(int rowHandle, GridColumn column)
		{
			var value = GetRowCellValue(rowHandle, column);
			var format = column.DisplayFormat;
			var text = format.Format != null ? string.Format(format.Format, "{0}", value) : Convert.ToString(value);
			// The row handle is passed as ListSourceRowIndex, which holds only because handles and
			// list indexes are the same in this stub.
			var e = new CustomColumnDisplayTextEventArgs(column, rowHandle, text);
			CustomColumnDisplayText?.Invoke(this, e);
			return e.DisplayText;
		}

		public GridViewInfo GetViewInfo()
		{
			return _viewInfo;
		}

		/// <summary>
		/// Only repaints the control; the DevExpress method also recalculates the view's layout,
		/// which this stub recomputes on every paint and hit test instead.
		/// </summary>
		public void LayoutChanged()
		{
			GridControl?.Invalidate();
		}

		/// <summary>Sets each visible column's width to fit its caption and its cells' texts.</summary>
		public void BestFitColumns()
		{
			var font = Appearance.Row.GetFont(GridControl?.Font ?? Control.DefaultFont);
			var headerFont = Appearance.HeaderPanel.GetFont(font);
			foreach (var column in VisibleColumns)
			{
				var width = TextRenderer.MeasureText(column.Caption ?? "", headerFont).Width;
				for (var i = 0; i < RowCount; i++)
					width = Math.Max(width, column.ColumnEdit is RepositoryItemTextEdit || column.ColumnEdit == null
						? TextRenderer.MeasureText(GetRowCellDisplayText(i, column) ?? "", font).Width : 60);
				column.Width = width + 12;
			}
		}

		public GridHitInfo CalcHitInfo(Point point)
		{
			var hit = new GridHitInfo();
			var layout = CalcLayout();
			if (point.Y < layout.HeaderHeight)
				return hit;
			var row = GridControl.TopRowIndex + (point.Y - layout.HeaderHeight) / layout.RowHeight;
			if (row >= RowCount)
				return hit;
			hit.RowHandle = row;
			hit.Column = layout.Columns.FirstOrDefault(x => x.Value.Left <= point.X && point.X < x.Value.Right).Key;
			return hit;
		}

		protected virtual int CalcRowHeight(Font font)
		{
			return font.Height + 8;
		}

		IEnumerable<GridColumn> VisibleColumns
		{
			get { return Columns.Where(x => x.Visible); }
		}

		class Layout
		{
			public int HeaderHeight, RowHeight;
			public List<KeyValuePair<GridColumn, Rectangle>> Columns = new List<KeyValuePair<GridColumn, Rectangle>>();
		}

		Layout CalcLayout()
		{
			var font = Appearance.Row.GetFont(GridControl.Font);
			var layout = new Layout { HeaderHeight = Appearance.HeaderPanel.GetFont(font).Height + 10, RowHeight = CalcRowHeight(font) };
			var columns = VisibleColumns.ToList();
			var total = Math.Max(1, columns.Sum(x => x.Width));
			var width = GridControl.DataWidth;
			var x0 = 0;
			foreach (var column in columns)
			{
				var w = OptionsView.ColumnAutoWidth ? (column == columns.Last() ? width - x0 : column.Width * width / total) : column.Width;
				layout.Columns.Add(new KeyValuePair<GridColumn, Rectangle>(column, new Rectangle(x0, 0, w, layout.RowHeight)));
				x0 += w;
			}
			return layout;
		}

		internal void SetDataSource(object dataSource)
		{
			if (_list is IBindingList old)
				old.ListChanged -= List_ListChanged;
			_list = dataSource as IList ?? (dataSource as IListSource)?.GetList();
			if (_list is IBindingList list)
				list.ListChanged += List_ListChanged;
			_focusedRowHandle = RowCount > 0 ? 0 : InvalidRowHandle;
			DataManagerReset?.Invoke(this, EventArgs.Empty);
			LayoutChanged();
		}

		void List_ListChanged(object sender, ListChangedEventArgs e)
		{
			// List changes raised on another thread are posted to the control's thread here; the
			// DevExpress grid expects its data source to change only on the UI thread.
			if (GridControl != null && GridControl.IsHandleCreated && GridControl.InvokeRequired)
			{
				GridControl.BeginInvoke(new Action(() => List_ListChanged(sender, e)));
				return;
			}
			if (_focusedRowHandle >= RowCount)
				_focusedRowHandle = RowCount - 1;
			if (_focusedRowHandle == InvalidRowHandle && RowCount > 0)
				_focusedRowHandle = 0;
			if (e.ListChangedType == ListChangedType.Reset)
				DataManagerReset?.Invoke(this, EventArgs.Empty);
			LayoutChanged();
		}

		internal GridCellInfo CreateCellInfo(int rowHandle, GridColumn column)
		{
			var layout = CalcLayout();
			var columnBounds = layout.Columns.FirstOrDefault(x => x.Key == column).Value;
			var bounds = new Rectangle(columnBounds.X, layout.HeaderHeight + (rowHandle - GridControl.TopRowIndex) * layout.RowHeight, columnBounds.Width, layout.RowHeight);
			var value = GetRowCellValue(rowHandle, column);
			var e = new CustomRowCellEditEventArgs(rowHandle, column, column.ColumnEdit ?? (value is bool ? DefaultCheckEdit : DefaultTextEdit));
			CustomRowCellEdit?.Invoke(this, e);
			var viewInfo = e.RepositoryItem.CreateViewInfo();
			viewInfo.Bounds = bounds;
			viewInfo.EditValue = value;
			viewInfo.DisplayText = GetRowCellDisplayText(rowHandle, column);
			viewInfo.Appearance = column.AppearanceCell;
			viewInfo.Font = Appearance.Row.GetFont(GridControl.Font);
			viewInfo.CalcViewInfo(null);
			return new GridCellInfo(bounds, viewInfo);
		}

		internal void Draw(Graphics g)
		{
			_viewInfo = new GridViewInfo(this);
			var layout = CalcLayout();
			var font = Appearance.Row.GetFont(GridControl.Font);
			var headerFont = Appearance.HeaderPanel.GetFont(font);
			var visibleRows = Math.Max(1, (GridControl.ClientSize.Height - layout.HeaderHeight) / layout.RowHeight);
			GridControl.UpdateScroll(RowCount, visibleRows);
			foreach (var column in layout.Columns)
			{
				var header = new Rectangle(column.Value.X, 0, column.Value.Width, layout.HeaderHeight);
				g.FillRectangle(SystemBrushes.Control, header);
				g.DrawRectangle(SystemPens.ControlDark, header.X, header.Y, header.Width - 1, header.Height - 1);
				TextRenderer.DrawText(g, column.Key.Caption, headerFont, Rectangle.Inflate(header, -4, 0),
					Appearance.HeaderPanel.GetForeColor(SystemColors.ControlText), TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
			}
			using (var linePen = new Pen(SystemColors.ControlLight))
				for (var row = GridControl.TopRowIndex; row < RowCount && row < GridControl.TopRowIndex + visibleRows + 1; row++)
				{
					var back = row == _focusedRowHandle
						? Appearance.FocusedRow.GetBackColor(Color.FromArgb(205, 230, 247))
						: Appearance.Row.GetBackColor(SystemColors.Window);
					foreach (var column in layout.Columns)
					{
						var cell = _viewInfo.GetGridCellInfo(row, column.Key);
						using (var brush = new SolidBrush(back))
							g.FillRectangle(brush, cell.Bounds);
						CustomDrawCell?.Invoke(this, new RowCellCustomDrawEventArgs(g, row, column.Key));
						cell.ViewInfo.Draw(g);
						if (OptionsView.ShowHorizontalLines != DefaultBoolean.False)
							g.DrawLine(linePen, cell.Bounds.Left, cell.Bounds.Bottom - 1, cell.Bounds.Right, cell.Bounds.Bottom - 1);
						if (OptionsView.ShowVerticalLines != DefaultBoolean.False)
							g.DrawLine(linePen, cell.Bounds.Right - 1, cell.Bounds.Top, cell.Bounds.Right - 1, cell.Bounds.Bottom);
					}
				}
		}

		internal void OnMouseDown(MouseEventArgs e)
		{
			var hit = CalcHitInfo(e.Location);
			if (!hit.InRow)
				return;
			FocusedRowHandle = hit.RowHandle;
			if (!hit.InRowCell)
				return;
			var value = GetRowCellValue(hit.RowHandle, hit.Column);
			RowCellClick?.Invoke(this, new RowCellClickEventArgs(e, hit.RowHandle, hit.Column));
			if (value is bool && OptionsBehavior.Editable && !OptionsBehavior.ReadOnly && !hit.Column.OptionsColumn.ReadOnly)
				SetRowCellValue(hit.RowHandle, hit.Column, !(bool)value);
		}
	}
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
	public class GridCellInfo
	{
		public GridCellInfo(Rectangle bounds, BaseEditViewInfo viewInfo)
		{
			Bounds = bounds;
			ViewInfo = viewInfo;
		}

		public Rectangle Bounds { get; }
		public BaseEditViewInfo ViewInfo { get; }
	}

	/// <summary>The cells as last painted; a cell not painted yet is calculated when asked for.</summary>
	public class GridViewInfo
	{
		readonly GridView _view;
		readonly Dictionary<KeyValuePair<int, GridColumn>, GridCellInfo> _cells = new Dictionary<KeyValuePair<int, GridColumn>, GridCellInfo>();

		public GridViewInfo(GridView view)
		{
			_view = view;
		}

		public GridCellInfo GetGridCellInfo(int rowHandle, GridColumn column)
		{
			if (column == null || _view.GetRow(rowHandle) == null)
				return null;
			var key = new KeyValuePair<int, GridColumn>(rowHandle, column);
			if (!_cells.TryGetValue(key, out var cell))
				_cells[key] = cell = _view.CreateCellInfo(rowHandle, column);
			return cell;
		}
	}
}
