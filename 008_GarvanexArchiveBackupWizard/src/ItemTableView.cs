/*
 * Shows an ItemTable's rows as a flat list in tree order, each row indented four spaces per
 * ancestor, with a Name column and one column per text function the page passes in. It refills
 * whenever the table's list changes, moving to the UI thread when needed. When the same items come
 * in the same order, it keeps the rows and writes only texts and checks that differ. A check by
 * the user goes through the item's CanCheck and reaches IsSelected after the event; checks set by
 * Fill itself are ignored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Garvanex.ArchiveBackupWizard
{
    /// <summary>
    /// The tree of an ItemTable as a list: each row indented below its parent, with a check box for
    /// its selection when the page lets rows be checked (only rows that CanCheck), and one column
    /// for each value the page shows.
    /// </summary>
    public class ItemTableView : UserControl
    {
        private readonly ListView _list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
        /// <summary>
        /// One text function per extra column; function j fills subitem j + 1, because subitem 0 is
        /// the name.
        /// </summary>
        private readonly Func<BaseTableItem, string>[] _columns;
        private ItemTable _table;
        /// <summary>
        /// True while Fill sets the check boxes, so List_ItemCheck does not take those changes for
        /// the user's.
        /// </summary>
        private bool _filling;

        public ItemTableView(bool checkable, params Tuple<string, int, Func<BaseTableItem, string>>[] columns)
        {
            _list.CheckBoxes = checkable;
            _list.Columns.Add(Properties.Resources.ItemTableView_Name_Column, 260);
            foreach (var column in columns)
                _list.Columns.Add(column.Item1, column.Item2);
            _columns = columns.Select(x => x.Item3).ToArray();
            _list.ItemCheck += List_ItemCheck;
            Controls.Add(_list);
        }

        public ItemTable Table
        {
            get { return _table; }
            set
            {
                // The old table is unsubscribed first, or its changes would keep refilling this
                // view. Null just empties the list.
                if (_table != null)
                    _table.Items.ListChanged -= Items_ListChanged;
                _table = value;
                if (_table != null)
                    _table.Items.ListChanged += Items_ListChanged;
                Fill();
            }
        }

        public static Tuple<string, int, Func<BaseTableItem, string>> Column(string header, int width, Func<BaseTableItem, string> text)
        {
            return Tuple.Create(header, width, text);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Table = null;
            base.Dispose(disposing);
        }

        private void Items_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (IsDisposed)
                return;
            // ListChanged may come from another thread, so Fill is queued onto the UI thread
            // there.
            if (InvokeRequired)
                BeginInvoke(new Action(Fill));
            else
                Fill();
        }

        /// <summary>Shows the rows: in place when they are the same rows, else anew.</summary>
        private void Fill()
        {
            var items = _table == null ? new BaseTableItem[0] : InTreeOrder(_table.Items.ToList()).ToArray();
            _filling = true;
            _list.BeginUpdate();
            try
            {
                // Rows are matched to items by reference and position: the same three items in the
                // same order only get their texts and checks updated, while a removed or moved
                // item rebuilds every row.
                var same = _list.Items.Count == items.Length && items.Select((x, i) => _list.Items[i].Tag == x).All(x => x);
                if (!same)
                {
                    _list.Items.Clear();
                    foreach (var item in items)
                        _list.Items.Add(new ListViewItem(new string[_columns.Length + 1]) { Tag = item });
                }
                for (var i = 0; i < items.Length; i++)
                {
                    var row = _list.Items[i];
                    row.Checked = items[i].IsSelected;
                    // A row two levels deep starts with eight spaces.
                    SetText(row, 0, new string(' ', 4 * Depth(items[i])) + items[i].Title);
                    for (var j = 0; j < _columns.Length; j++)
                        SetText(row, j + 1, _columns[j](items[i]));
                }
            }
            finally
            {
                _list.EndUpdate();
                _filling = false;
            }
        }

        /// <summary>The rows with each one's children right below it, in the order they were added.</summary>
        private static IEnumerable<BaseTableItem> InTreeOrder(List<BaseTableItem> items)
        {
            var children = items.ToLookup(x => x.ParentId);
            // A row whose parent is not in the list counts as a root, so it is still shown.
            var roots = items.Where(x => x.ParentId == null || !items.Contains(x.ParentId)).ToList();
            // Roots and children are pushed in reverse so they pop in their added order: roots A
            // and B, with A having A1 and A2, come out as A, A1, A2, B.
            var stack = new Stack<BaseTableItem>(Enumerable.Reverse(roots));
            while (stack.Count > 0)
            {
                var item = stack.Pop();
                yield return item;
                foreach (var child in children[item.Id].Reverse())
                    stack.Push(child);
            }
        }

        private static void SetText(ListViewItem row, int index, string text)
        {
            // Writes only a changed text, so an unchanged refill redraws nothing; null shows as
            // empty.
            if (row.SubItems[index].Text != (text ?? ""))
                row.SubItems[index].Text = text ?? "";
        }

        private static int Depth(BaseTableItem item)
        {
            var depth = 0;
            // Counts ancestors by following ParentId while it is a BaseTableItem; a root gives 0.
            for (var parent = item.ParentId as BaseTableItem; parent != null; parent = parent.ParentId as BaseTableItem)
                depth++;
            return depth;
        }

        private void List_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (_filling)
                return;
            var item = (BaseTableItem)_list.Items[e.Index].Tag;
            if (!item.CanCheck())
            {
                // Keeping the current value refuses the check, so the box does not change.
                e.NewValue = e.CurrentValue;
                return;
            }
            var selected = e.NewValue == CheckState.Checked;
            // The page refills the list when the selection changes, so it changes after this event.
            BeginInvoke(new Action(() => item.IsSelected = selected));
        }
    }
}
