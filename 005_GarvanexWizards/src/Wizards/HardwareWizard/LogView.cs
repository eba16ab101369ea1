/*
 * Shows the LogViewModel's events in an owner-drawn list box. Each line is measured to its own
 * height and drawn in a colour chosen by its severity, and every change to the bound list scrolls
 * to the last line. The view model is attached on ViewModelBinding and detached on
 * ViewModelUnbinding, so the list's data source and the ListChanged handler always belong to the
 * same Events list.
 */
using System.Drawing;
using System.Windows.Forms;
using Garvanex.Controls.Controls;

namespace Garvanex.Wizards.Wizards.HardwareWizard
{
    /// <summary>Shows the log's lines coloured by severity, following the newest.</summary>
    public class LogView : GarvanexXtraView
    {
        private readonly ListBox _list = new ListBox { Dock = DockStyle.Fill, DrawMode = DrawMode.OwnerDrawVariable, IntegralHeight = false, HorizontalScrollbar = true };

        public LogView()
        {
            Text = "Log";
            Size = new Size(640, 400);
            ViewModelType = typeof(LogViewModel);
            Controls.Add(_list);
            // With OwnerDrawVariable each line gets its own height. The empty proposed size and
            // ExpandTabs measure the text the way DrawItem draws it, and two pixels are added for
            // spacing.
            _list.MeasureItem += (s, e) => e.ItemHeight = TextRenderer.MeasureText(_list.Items[e.Index].ToString(), _list.Font, Size.Empty, TextFormatFlags.ExpandTabs).Height + 2;
            _list.DrawItem += List_DrawItem;
            ViewModelBinding += (s, e) =>
            {
                _list.DataSource = ((LogViewModel)ViewModel).Events;
                ((LogViewModel)ViewModel).Events.ListChanged += Events_ListChanged;
            };
            ViewModelUnbinding += (s, e) =>
            {
                ((LogViewModel)ViewModel).Events.ListChanged -= Events_ListChanged;
                _list.DataSource = null;
            };
        }

        private void Events_ListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            if (_list.Items.Count > 0)
                _list.TopIndex = _list.Items.Count - 1;
        }

        private void List_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0)
                return;
            var item = (LogEvent)_list.Items[e.Index];
            // Default, and any severity not listed, falls back to the window text colour.
            var color = item.Severity == EventSeverity.Error ? Color.Red : item.Severity == EventSeverity.Warning ? Color.DarkOrange
                : item.Severity == EventSeverity.Success ? Color.Green : item.Severity == EventSeverity.Info ? Color.RoyalBlue : SystemColors.WindowText;
            e.DrawBackground();
            TextRenderer.DrawText(e.Graphics, item.ToString(), e.Font, e.Bounds, color, TextFormatFlags.ExpandTabs);
        }
    }
}
