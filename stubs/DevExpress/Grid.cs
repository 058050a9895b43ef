// Stand-in for the DevExpress grid (DevExpress.XtraGrid, DevExpress.XtraEditors.Repository) on a plain
// DataGridView: the grid view's columns become the DataGridView's columns, and the grid raises
// ShowingEditor, CellValueChanged and CustomColumnDisplayText from the DataGridView's own events.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraEditors.Repository
{
    public abstract class RepositoryItem : ISupportInitialize
    {
        public string Name { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        public object ValueChecked { get; set; } = true;
        public object ValueUnchecked { get; set; } = false;
    }

    /// <summary>
    /// The column becomes a plain text box here, and MinValue, MaxValue and IsFloatValue are not
    /// applied. DevExpress shows a spin editor instead.
    /// </summary>
    public class RepositoryItemSpinEdit : RepositoryItem
    {
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; }
        public bool IsFloatValue { get; set; } = true;
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
    }

    public class GridColumn
    {
        private string _caption;

        public string FieldName { get; set; }
        public string Name { get; set; }
        public bool Visible { get; set; }
        public int VisibleIndex { get; set; }
        public int Width { get; set; } = 75;
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
        public DevExpress.XtraEditors.Repository.RepositoryItem ColumnEdit { get; set; }
        public FormatInfo DisplayFormat { get; } = new FormatInfo();

        public string Caption
        {
            get => _caption ?? FieldName;
            set
            {
                _caption = value;
                if (GridColumnBinding != null)
                    GridColumnBinding.HeaderText = Caption;
            }
        }

        internal DataGridViewColumn GridColumnBinding { get; set; }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public abstract class BaseView : ISupportInitialize
    {
        public string Name { get; set; }
        public GridControl GridControl { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(int rowHandle, GridColumn column, object value)
        {
            RowHandle = rowHandle;
            Column = column;
            Value = value;
        }

        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object Value { get; }
    }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        public CustomColumnDisplayTextEventArgs(GridColumn column, object value, string displayText)
        {
            Column = column;
            Value = value;
            DisplayText = displayText;
        }

        public GridColumn Column { get; }
        public object Value { get; }
        public string DisplayText { get; set; }
    }

    public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public class OptionsBehavior
    {
        public bool Editable { get; set; } = true;
    }

    public class OptionsView
    {
        /// <summary>
        /// Stored but ignored: no group panel is ever shown here, while DevExpress shows one by
        /// default.
        /// </summary>
        public bool ShowGroupPanel { get; set; } = true;
    }

    public class GridView : BaseView
    {
        public List<GridColumn> Columns { get; } = new List<GridColumn>();
        public OptionsBehavior OptionsBehavior { get; } = new OptionsBehavior();
        public OptionsView OptionsView { get; } = new OptionsView();

        public event CancelEventHandler ShowingEditor;
        public event CellValueChangedEventHandler CellValueChanged;
        public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;

        public GridColumn FocusedColumn => ColumnOf(GridControl?.Grid.CurrentCell?.ColumnIndex ?? -1);

        public object GetFocusedRow() => GridControl?.Grid.CurrentRow?.DataBoundItem;

        public object GetRow(int rowHandle)
            => GridControl != null && rowHandle >= 0 && rowHandle < GridControl.Grid.Rows.Count ? GridControl.Grid.Rows[rowHandle].DataBoundItem : null;

        /// <summary>
        /// The display text of a cell, as the grid shows it.
        /// </summary>
        public string GetDisplayText(GridColumn column, object value)
        {
            var text = value is IFormattable formattable && column.DisplayFormat.FormatString.Length > 0
                ? formattable.ToString(column.DisplayFormat.FormatString, null)
                : Convert.ToString(value) ?? string.Empty;
            var args = new CustomColumnDisplayTextEventArgs(column, value, text);
            CustomColumnDisplayText?.Invoke(this, args);
            return args.DisplayText;
        }

        internal GridColumn ColumnOf(int index) => Columns.FirstOrDefault(c => c.GridColumnBinding != null && c.GridColumnBinding.Index == index);

        internal void RaiseShowingEditor(CancelEventArgs e) => ShowingEditor?.Invoke(this, e);

        internal void RaiseCellValueChanged(CellValueChangedEventArgs e) => CellValueChanged?.Invoke(this, e);
    }
}

namespace DevExpress.XtraGrid
{
    public class GridControl : UserControl, ISupportInitialize
    {
        public GridControl()
        {
            Grid = new DataGridView { Dock = DockStyle.Fill, AutoGenerateColumns = false, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false };
            Grid.CellBeginEdit += (s, e) =>
            {
                var args = new CancelEventArgs();
                View?.RaiseShowingEditor(args);
                e.Cancel = args.Cancel;
            };
            Grid.CurrentCellDirtyStateChanged += (s, e) =>
            {
                if (Grid.CurrentCell is DataGridViewCheckBoxCell)
                    Grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            Grid.CellValueChanged += (s, e) =>
            {
                if (e.RowIndex >= 0)
                    View?.RaiseCellValueChanged(new CellValueChangedEventArgs(e.RowIndex, View.ColumnOf(e.ColumnIndex), Grid[e.ColumnIndex, e.RowIndex].Value));
            };
            Grid.CellFormatting += (s, e) =>
            {
                var column = View?.ColumnOf(e.ColumnIndex);
                if (column != null && !(Grid.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn))
                {
                    e.Value = View.GetDisplayText(column, e.Value);
                    e.FormattingApplied = true;
                }
            };
            Controls.Add(Grid);
        }

        internal DataGridView Grid { get; }
        internal GridView View => MainView as GridView;

        public BaseView MainView { get; set; }
        public List<DevExpress.XtraEditors.Repository.RepositoryItem> RepositoryItems { get; } = new List<DevExpress.XtraEditors.Repository.RepositoryItem>();
        public List<BaseView> ViewCollection { get; } = new List<BaseView>();

        public object DataSource
        {
            get => Grid.DataSource;
            set => Grid.DataSource = value;
        }

        public void BeginInit()
        {
        }

        /// <summary>
        /// The view's columns, set up by now, become the DataGridView's.
        /// </summary>
        public void EndInit()
        {
            // Columns are built only here, from the columns visible at this moment. DevExpress
            // shows a column that is added, shown or hidden later at once; in this stub such later
            // changes don't reach the grid, except for a caption change.
            Grid.Columns.Clear();
            foreach (var column in View?.Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex) ?? Enumerable.Empty<GridColumn>())
            {
                DataGridViewColumn gridColumn = column.ColumnEdit is DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit
                    ? new DataGridViewCheckBoxColumn()
                    : new DataGridViewTextBoxColumn();
                gridColumn.DataPropertyName = column.FieldName;
                gridColumn.Name = column.Name;
                gridColumn.Width = column.Width;
                gridColumn.ReadOnly = !column.OptionsColumn.AllowEdit || !View.OptionsBehavior.Editable;
                column.GridColumnBinding = gridColumn;
                gridColumn.HeaderText = column.Caption;
                Grid.Columns.Add(gridColumn);
            }
        }

        /// <summary>
        /// Here this only repaints the DataGridView through Control.Refresh, while DevExpress
        /// re-reads the data source.
        /// </summary>
        public void RefreshDataSource() => Grid.Refresh();

        /// <summary>
        /// Visible columns and, per bound row, the text each cell shows.
        /// </summary>
        internal (IReadOnlyList<string> Captions, IReadOnlyList<IReadOnlyList<object>> Rows) Snapshot()
        {
            var columns = View.Columns.Where(c => c.GridColumnBinding != null).OrderBy(c => c.GridColumnBinding.Index).ToList();
            var items = (DataSource as BindingSource)?.List ?? DataSource as System.Collections.IList ?? new object[0];
            var rows = items.Cast<object>()
                .Select(item => (IReadOnlyList<object>)columns.Select(c =>
                {
                    var value = item.GetType().GetProperty(c.FieldName)?.GetValue(item);
                    return value is bool || value is int || value is decimal ? value : (object)View.GetDisplayText(c, value);
                }).ToList())
                .ToList();
            return (columns.Select(c => c.Caption).ToList(), rows);
        }
    }
}
