/*
 * Builds grid columns from typed property expressions. A GridColumnBinder method creates a
 * GarvanexGridColumn with field name, caption, width and an editor chosen by GridColumnType, then
 * wraps it in a ColumnBinder. Each ColumnBinder method changes that same column and returns the
 * binder, so calls chain. No column is added to a view here: GridViewBinder.AddColumn takes
 * ColumnBinder.GridColumn and adds it.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Grid;
using Garvanex.Controls.Grids.CustomGrid;
using Garvanex.Infrastructure.Utililities;

namespace Garvanex.Controls.Grids.Heplers
{
    public enum GridColumnType
    {
        Text,
        Check,
        ProgressBar
    }

    /// <summary>Makes the columns of a grid from properties of its row type.</summary>
    public class GridColumnBinder
    {
        /// <summary>
        /// Any type other than Check and ProgressBar, Text included, gets the text editor.
        /// </summary>
        public static RepositoryItem CreateColumnEdit(GridColumnType type)
        {
            switch (type)
            {
                case GridColumnType.Check:
                    return new RepositoryItemCheckEdit();
                case GridColumnType.ProgressBar:
                    return new RepositoryItemProgressBar();
                default:
                    return new RepositoryItemTextEdit();
            }
        }

        /// <summary>A column of the property; a bool property gets a check box, any other a text.</summary>
        public ColumnBinder<TItem, TValue> NewColumn<TItem, TValue>(string caption, int width, Expression<Func<TItem, TValue>> property)
        {
            // Only an exact bool picks Check; a bool? property gets a text column.
            return NewColumn(typeof(TValue) == typeof(bool) ? GridColumnType.Check : GridColumnType.Text, caption, width, property);
        }

        public ColumnBinder<TItem, TValue> NewTextColumn<TItem, TValue>(string caption, int width, Expression<Func<TItem, TValue>> property)
        {
            return NewColumn(GridColumnType.Text, caption, width, property);
        }

        public ColumnBinder<TItem, TValue> NewColumn<TItem, TValue>(GridColumnType type, string caption, int width, Expression<Func<TItem, TValue>> property)
        {
            // The field name is taken from the property expression, so the grid reads that
            // property of each row.
            return new ColumnBinder<TItem, TValue>(new GarvanexGridColumn
            {
                FieldName = ReflectionHelpers.GetPropertyName(property),
                Caption = caption,
                Width = width,
                ColumnEdit = CreateColumnEdit(type)
            });
        }
    }

    /// <summary>Sets up one column; each call returns the binder for the next.</summary>
    public class ColumnBinder<TItem, TValue>
    {
        public ColumnBinder(GarvanexGridColumn column)
        {
            GridColumn = column;
        }

        public GarvanexGridColumn GridColumn { get; }

        /// <summary>The column sorts with the comparer; a value that is no T is compared by its display text.</summary>
        public ColumnBinder<TItem, TValue> CompareWith<T>(IComparer<T> comparer)
        {
            var column = GridColumn;
            // The provider in DisplayFormat.Format is read at each comparison, not at this call,
            // so FormatWith may come before or after CompareWith. For example, with
            // BinaryBytesFormatter and a string comparer, a long 1536 is compared as its text "1.5
            // KB".
            Func<object, T> convert = x => x is T ? (T)x : (T)(object)string.Format(column.DisplayFormat.Format, "{0}", x);
            // The grid sorts with this object comparer, which converts both values and hands them
            // to the typed comparer.
            column.SortComparer = Comparer<object>.Create((x, y) => comparer.Compare(convert(x), convert(y)));
            return this;
        }

        public ColumnBinder<TItem, TValue> FormatWith(IFormatProvider formatter)
        {
            // CompareWith also uses this provider to turn non-T values into text.
            GridColumn.DisplayFormat.Format = formatter;
            return this;
        }

        public ColumnBinder<TItem, TValue> AlignText(HorzAlignment alignment = HorzAlignment.Center)
        {
            // Cells and header get the same alignment, centred when none is given.
            GridColumn.AppearanceCell.TextOptions.HAlignment = alignment;
            GridColumn.AppearanceHeader.TextOptions.HAlignment = alignment;
            return this;
        }

        public ColumnBinder<TItem, TValue> Readonly()
        {
            GridColumn.OptionsColumn.ReadOnly = true;
            return this;
        }

        public ColumnBinder<TItem, TValue> Sort(bool allow)
        {
            // Only True or False is set, so the column never falls back to the view's default.
            GridColumn.OptionsColumn.AllowSort = allow ? DefaultBoolean.True : DefaultBoolean.False;
            return this;
        }

        public ColumnBinder<TItem, TValue> Do(Action<ColumnBinder<TItem, TValue>> action)
        {
            // The action gets this binder, so it can chain more settings, or pick them by a
            // condition, without breaking the outer chain.
            action(this);
            return this;
        }
    }
}
