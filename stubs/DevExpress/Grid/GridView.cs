// Stand-in for DevExpress built on WinForms: DevExpress.XtraGrid.Views.Grid.GridView, driving its GridControl's DataGridView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Views.Grid
{
    /// <summary>
    /// A table view. Once it is a GridControl's MainView it fills the grid's DataGridView: one column per GridColumn
    /// (made from the data source's properties when the view has none) and one row per item.
    /// A row handle is the row's position in the list (the new-item row is GridControl.NewItemRowHandle).
    /// </summary>
    public class GridView : ColumnView
    {
        private readonly GridColumnCollection _columns;
        private int _syncSuspended;
        private bool _rebinding;
        private int _editedRow = -1;
        private object _rowBeforeEdit;
        private List<KeyValuePair<PropertyDescriptor, object>> _valuesBeforeEdit;
        private bool _showingError;
        private bool _returning;
        private bool _committingNewRow;
        private bool _settingCell;
        private int _columnPanelRowHeight = -1;
        private string _activeFilterString;

        public GridView()
        {
            _columns = new GridColumnCollection(this);
            OptionsBehavior = new GridOptionsBehavior(this);
            OptionsView = new GridOptionsView(this);
            OptionsSelection = new GridOptionsSelection(this);
            OptionsNavigation = new GridOptionsNavigation(this);
            OptionsDetail = new GridOptionsDetail(this);
            Appearance = new GridViewAppearances(ApplyAppearance);
            AppearancePrint = new GridViewAppearances(null);
        }

        private DataGridView Grid => Host?.Grid;
        private BindingSource Binding => Host?.Binding;

        #region Properties

        public override GridColumnCollection Columns => _columns;

        /// <summary>The visible columns, in column order.</summary>
        public ReadOnlyCollection<GridColumn> VisibleColumns => GetVisibleColumns().ToList().AsReadOnly();

        public GridOptionsBehavior OptionsBehavior { get; }
        public GridOptionsView OptionsView { get; }
        public GridOptionsSelection OptionsSelection { get; }
        public GridOptionsNavigation OptionsNavigation { get; }
        public GridOptionsDetail OptionsDetail { get; }
        public GridViewAppearances Appearance { get; }
        public GridViewAppearances AppearancePrint { get; }
        public DrawFocusRectStyle FocusRectStyle { get; set; }
        public int DetailHeight { get; set; } = 350;

        /// <summary>Height of the column header row (-1: automatic).</summary>
        public int ColumnPanelRowHeight { get => _columnPanelRowHeight; set { _columnPanelRowHeight = value; ApplyOptions(); } }

        /// <summary>Number of data rows (the new-item row is not counted).</summary>
        public int RowCount => Binding?.Count ?? 0;

        /// <summary>
        /// Like RowCount, this counts every item of the binding, including rows that
        /// ActiveFilterString hides. In DevExpress, RowCount and DataRowCount count only the rows
        /// that pass the active filter.
        /// </summary>
        public int DataRowCount => RowCount;

        public int SelectedRowsCount => GetSelectedRows().Length;

        public bool IsEditing => Grid?.IsCurrentCellInEditMode ?? false;

        public override int FocusedRowHandle
        {
            get
            {
                var grid = Grid;
                if (NewRowStripActive && Host.NewRowGrid.ContainsFocus) return GridControl.NewItemRowHandle;
                if (grid?.CurrentCell != null) return grid.CurrentCell.RowIndex;
                var binding = Binding;
                if (binding != null && binding.Count > 0 && (grid == null || grid.Rows.Count == 0)) return binding.Position;
                return GridControl.InvalidRowHandle;
            }
            set
            {
                var grid = Grid;
                if (grid == null) return;
                if (value == GridControl.NewItemRowHandle)
                {
                    if (NewRowStripActive) FocusNewRowStrip(grid.CurrentCell?.ColumnIndex ?? FirstVisibleColumnIndex());
                    return;
                }
                int index = HandleToRowIndex(value);
                if (index < 0 || index >= grid.Rows.Count)
                {
                    if (grid.Rows.Count == 0 && Binding != null && value >= 0 && value < Binding.Count) Binding.Position = value;
                    else if (value == GridControl.InvalidRowHandle) RunSafely(() => grid.CurrentCell = null);
                    return;
                }
                int column = grid.CurrentCell?.OwningColumn.Visible == true ? grid.CurrentCell.ColumnIndex : FirstVisibleColumnIndex();
                if (column < 0) return;
                MoveTo(index, column);
            }
        }

        /// <summary>The column of the focused cell.</summary>
        public GridColumn FocusedColumn
        {
            get => Grid?.CurrentCell?.OwningColumn?.Tag as GridColumn;
            set
            {
                var grid = Grid;
                if (grid == null || value?.GridViewColumn == null || !value.GridViewColumn.Visible || value.GridViewColumn.DataGridView != grid) return;
                int row = grid.CurrentCell?.RowIndex ?? (grid.Rows.Count > 0 ? 0 : -1);
                if (row < 0) return;
                MoveTo(row, value.GridViewColumn.Index);
            }
        }

        #endregion

        #region Events

        public event InitNewRowEventHandler InitNewRow;
        public event RowDeletingEventHandler RowDeleting;
        public event ValidateRowEventHandler ValidateRow;
        public event InvalidRowExceptionEventHandler InvalidRowException;
        public event CancelEventHandler ShowingEditor;
        public event RowCellCustomDrawEventHandler CustomDrawCell;
        public event RowCellStyleEventHandler RowCellStyle;
        public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;
        public event CellValueChangedEventHandler CellValueChanged;

        /// <summary>Master-detail events: MasterRowGetRelationName names the relation the detail pane shows; MasterRowEmpty is kept for callers (not raised).</summary>
        public event MasterRowEmptyEventHandler MasterRowEmpty;
        public event MasterRowGetRelationNameEventHandler MasterRowGetRelationName;

        public event KeyEventHandler KeyDown;
        public event MouseEventHandler MouseDown;

        /// <summary>Raises KeyDown; unless a handler took it, Ctrl+Del deletes the selected rows of an editable view.</summary>
        internal void RaiseKeyDown(KeyEventArgs e)
        {
            KeyDown?.Invoke(this, e);
            if (e.Handled || e.KeyData != (Keys.Control | Keys.Delete) || !OptionsBehavior.Editable || OptionsBehavior.ReadOnly || IsEditing) return;
            DeleteSelectedRows();
            e.Handled = true;
        }

        /// <summary>The relation a row's details come from: the level's, or the one MasterRowGetRelationName names.</summary>
        internal string GetRelationName(int rowHandle, string levelRelation)
        {
            var args = new MasterRowGetRelationNameEventArgs(rowHandle, 0) { RelationName = levelRelation };
            MasterRowGetRelationName?.Invoke(this, args);
            return args.RelationName;
        }

        internal void RaiseMouseDown(MouseEventArgs e) => MouseDown?.Invoke(this, e);

        #endregion

        #region Rows

        public override object GetRow(int rowHandle)
        {
            var binding = Binding;
            if (binding == null) return null;
            if (rowHandle < 0 || rowHandle >= binding.Count) return null;
            return binding[rowHandle];
        }

        public object GetFocusedRow() => GetRow(FocusedRowHandle);

        public override object GetRowCellValue(int rowHandle, GridColumn column)
        {
            if (column == null) return null;
            var row = GetRow(rowHandle);
            if (row == null) return null;
            var property = FindProperty(column.FieldName);
            if (property != null) return property.GetValue(row);
            var cell = UnboundCell(rowHandle, column);
            return cell?.Value;
        }

        public override object GetRowCellValue(int rowHandle, string fieldName) => GetRowCellValue(rowHandle, Columns.ColumnByFieldName(fieldName) ?? new GridColumn { FieldName = fieldName });

        public object GetFocusedRowCellValue(string fieldName) => GetRowCellValue(FocusedRowHandle, fieldName);

        public object GetFocusedRowCellValue(GridColumn column) => GetRowCellValue(FocusedRowHandle, column);

        public void SetRowCellValue(int rowHandle, string fieldName, object value) =>
            SetRowCellValue(rowHandle, Columns.ColumnByFieldName(fieldName) ?? new GridColumn { FieldName = fieldName }, value);

        /// <summary>Writes a value into the row's property (converted to its type) and raises CellValueChanged.</summary>
        public void SetRowCellValue(int rowHandle, GridColumn column, object value)
        {
            var row = GetRow(rowHandle);
            if (row == null || column == null) return;
            var property = FindProperty(column.FieldName);
            if (property != null)
            {
                if (property.IsReadOnly) return;
                property.SetValue(row, ConvertTo(value, property.PropertyType));
            }
            else
            {
                var cell = UnboundCell(rowHandle, column);
                if (cell == null) return;
                _settingCell = true;
                try { cell.Value = value; }
                finally { _settingCell = false; }
            }
            int index = HandleToRowIndex(rowHandle);
            var grid = Grid;
            if (grid != null && index >= 0 && index < grid.Rows.Count) grid.InvalidateRow(index);
            CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(rowHandle, column, value));
        }

        /// <summary>Position of the focused row in the data source, or -1.</summary>
        public int GetFocusedDataSourceRowIndex()
        {
            int handle = FocusedRowHandle;
            return handle >= 0 && handle < RowCount ? handle : -1;
        }

        /// <summary>Row handle of a data source position (the same number here).</summary>
        public int GetRowHandle(int dataSourceIndex) => dataSourceIndex >= 0 && dataSourceIndex < RowCount ? dataSourceIndex : GridControl.InvalidRowHandle;

        /// <summary>
        /// The visible index is taken as the data position even while ActiveFilterString hides
        /// rows. In DevExpress, a visible index counts only the rows on screen, so the two differ
        /// once a filter hides any row.
        /// </summary>
        public int GetVisibleRowHandle(int rowVisibleIndex) => rowVisibleIndex >= 0 && rowVisibleIndex < RowCount ? rowVisibleIndex : GridControl.InvalidRowHandle;

        /// <summary>Handles of the selected rows (the focused row when none is selected), ascending.</summary>
        public int[] GetSelectedRows()
        {
            var grid = Grid;
            var handles = new SortedSet<int>();
            int rowCount = RowCount;
            if (grid != null)
            {
                foreach (DataGridViewRow row in grid.SelectedRows)
                    if (!row.IsNewRow && row.Index < rowCount) handles.Add(row.Index);
                if (grid.SelectionMode != DataGridViewSelectionMode.FullRowSelect)
                    foreach (DataGridViewCell cell in grid.SelectedCells)
                        if (!cell.OwningRow.IsNewRow && cell.RowIndex < rowCount) handles.Add(cell.RowIndex);
            }
            if (handles.Count == 0)
            {
                int focused = FocusedRowHandle;
                if (focused >= 0 && focused < rowCount) handles.Add(focused);
            }
            return handles.ToArray();
        }

        public bool IsRowSelected(int rowHandle) => Array.IndexOf(GetSelectedRows(), rowHandle) >= 0;

        /// <summary>Adds an item through the data source, raises InitNewRow for it and focuses it.</summary>
        public void AddNewRow()
        {
            var grid = Grid;
            grid?.EndEdit();
            if (grid?.CurrentCell != null && !ValidateLeavingRow(grid.CurrentCell.RowIndex)) return;
            int handle = AddItem();
            if (handle >= 0) FocusedRowHandle = handle;
        }

        /// <summary>Adds a new item to the data source and raises InitNewRow; returns its handle or -1.</summary>
        private int AddItem()
        {
            var binding = Binding;
            if (binding == null || !binding.AllowNew) return -1;
            object item;
            try
            {
                item = binding.AddNew();
                binding.EndEdit();
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is NotSupportedException || ex is MissingMethodException)
            {
                return -1;
            }
            int handle = binding.IndexOf(item);
            if (handle < 0) return -1;
            if (!(binding.List is IBindingList)) RunSafely(() => binding.ResetBindings(false));
            _editedRow = handle;
            _rowBeforeEdit = item;
            _valuesBeforeEdit = null; // added: nothing to go back to
            InitNewRow?.Invoke(this, new InitNewRowEventArgs(handle));
            Host?.ShowDetail(); // the new row's details as InitNewRow left them
            return handle;
        }

        /// <summary>Raises RowDeleting for each selected row and removes the rows not cancelled.</summary>
        public void DeleteSelectedRows()
        {
            var binding = Binding;
            if (binding == null) return;
            Grid?.EndEdit();
            foreach (int handle in GetSelectedRows().OrderByDescending(h => h))
            {
                var row = GetRow(handle);
                if (row == null) continue;
                var args = new RowDeletingEventArgs(handle, row);
                RowDeleting?.Invoke(this, args);
                if (args.Cancel) continue;
                int index = binding.IndexOf(row);
                if (index >= 0) binding.RemoveAt(index);
            }
            // A handler may have removed the item from a plain list itself: show the list as it now is.
            if (!(binding.List is IBindingList)) RunSafely(() => binding.ResetBindings(false));
        }

        public GridHitInfo CalcHitInfo(Point point)
        {
            var grid = Grid;
            if (grid == null) return new GridHitInfo(GridControl.InvalidRowHandle, null, point);
            var hit = grid.HitTest(point.X, point.Y);
            int handle = hit.RowIndex >= 0 ? hit.RowIndex : GridControl.InvalidRowHandle;
            var column = hit.ColumnIndex >= 0 ? grid.Columns[hit.ColumnIndex].Tag as GridColumn : null;
            return new GridHitInfo(handle, column, point);
        }

        #endregion

        #region Editing and refreshing

        /// <summary>Saves the value being edited into the row, keeping the editor open.</summary>
        public void PostEditor()
        {
            var grid = Grid;
            if (grid != null && grid.IsCurrentCellInEditMode) grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        /// <summary>Saves the value being edited and closes the editor.</summary>
        public void CloseEditor() => Grid?.EndEdit();

        /// <summary>Ends editing and commits the current row to the data source.</summary>
        public void CommitEditingAndPostChanges()
        {
            Grid?.EndEdit();
            Binding?.EndEdit();
        }

        /// <summary>Shows the data source's current contents.</summary>
        public void RefreshData()
        {
            var binding = Binding;
            if (binding != null) RunSafely(() => binding.ResetBindings(false));
            Grid?.Invalidate();
        }

        public void RefreshRow(int rowHandle)
        {
            var binding = Binding;
            if (binding != null && rowHandle >= 0 && rowHandle < binding.Count) RunSafely(() => binding.ResetItem(rowHandle));
            var grid = Grid;
            int index = HandleToRowIndex(rowHandle);
            if (grid != null && index >= 0 && index < grid.Rows.Count) grid.InvalidateRow(index);
        }

        public void RefreshEditor(bool updateEditorValue)
        {
            var grid = Grid;
            if (grid == null) return;
            if (grid.IsCurrentCellInEditMode && updateEditorValue) grid.RefreshEdit();
            grid.Invalidate();
        }

        /// <summary>Removes the sorting the user set (the stand-in shows rows in list order and offers none).</summary>
        public void ClearSorting() { }

        /// <summary>Removes the column filters the user set (the stand-in offers none).</summary>
        public void ClearColumnsFilter() { }

        /// <summary>Shows only the rows that match the filter; the stand-in reads filters of the form "[Field] = Value".</summary>
        public string ActiveFilterString
        {
            get => _activeFilterString;
            set { _activeFilterString = value; ApplyFilter(); }
        }

        /// <summary>
        /// Hides the rows that do not match ActiveFilterString. The DataGridView keeps the row at the binding's position
        /// visible, so the position moves to a shown row first; when no row matches, the grid is left unbound (empty).
        /// </summary>
        private void ApplyFilter()
        {
            var grid = Grid;
            var binding = Binding;
            if (grid == null || binding == null || string.IsNullOrEmpty(_activeFilterString)) return;
            // Only a single "[Field] = Value" comparison is read, and it is matched as invariant
            // text, ignoring case. Any other criteria string, or a field with no property, leaves
            // every row shown. DevExpress parses its full criteria language instead.
            var match = System.Text.RegularExpressions.Regex.Match(_activeFilterString, @"^\s*\[(\w+)\]\s*=\s*'?(.*?)'?\s*$");
            var property = match.Success ? FindProperty(match.Groups[1].Value) : null;
            var shown = Enumerable.Range(0, binding.Count).Select(i => property == null || string.Equals(
                Convert.ToString(property.GetValue(binding[i]), CultureInfo.InvariantCulture), match.Groups[2].Value, StringComparison.OrdinalIgnoreCase)).ToList();
            bool any = shown.Count == 0 || shown.Contains(true);
            _rebinding = true;
            try
            {
                var source = any ? binding : null;
                if (grid.DataSource != source) grid.DataSource = source;
                if (!any) return;
                if (binding.Position >= 0 && binding.Position < shown.Count && !shown[binding.Position]) binding.Position = shown.IndexOf(true);
                for (int i = 0; i < grid.Rows.Count && i < shown.Count; i++)
                    if (grid.Rows[i].Visible != shown[i]) grid.Rows[i].Visible = shown[i];
            }
            finally { _rebinding = false; }
        }

        public void BestFitColumns()
        {
            var grid = Grid;
            if (grid == null) return;
            foreach (DataGridViewColumn column in grid.Columns)
                if (column.Visible && column.InheritedAutoSizeMode != DataGridViewAutoSizeColumnMode.Fill)
                    RunSafely(() => grid.AutoResizeColumn(column.Index, DataGridViewAutoSizeColumnMode.AllCells));
        }

        /// <summary>
        /// VisibleColumns is built from this method, so it keeps the order of Columns. In
        /// DevExpress, VisibleColumns is ordered by each column's VisibleIndex.
        /// </summary>
        public IEnumerable<GridColumn> GetVisibleColumns() => Columns.Where(c => c.Visible);

        #endregion

        #region Attaching to the grid

        internal override void Attach(GridControl host)
        {
            base.Attach(host);
            var grid = host.Grid;
            grid.CellFormatting += Grid_CellFormatting;
            grid.CellPainting += Grid_CellPainting;
            grid.CellBeginEdit += Grid_CellBeginEdit;
            grid.CellEndEdit += Grid_CellEndEdit;
            grid.CellValueChanged += Grid_CellValueChanged;
            grid.CurrentCellDirtyStateChanged += Grid_CurrentCellDirtyStateChanged;
            grid.CellContentClick += Grid_CellContentClick;
            var strip = host.NewRowGrid;
            strip.CellFormatting += Grid_CellFormatting;
            strip.CellBeginEdit += Grid_CellBeginEdit;
            strip.CellValueChanged += NewRow_CellValueChanged;
            strip.CurrentCellDirtyStateChanged += Grid_CurrentCellDirtyStateChanged;
            strip.CellContentClick += Grid_CellContentClick;
            strip.DataError += Grid_DataError;
            grid.ColumnWidthChanged += Grid_ColumnWidthChanged;
            grid.Scroll += Grid_Scroll;
            grid.RowLeave += Grid_RowLeave;
            grid.MouseUp += Grid_MouseUp;
            grid.DataError += Grid_DataError;
            ApplyOptions();
            ApplyAppearance();
            OnDataSourceChanged();
        }

        internal override void Detach()
        {
            var grid = Grid;
            if (grid != null)
            {
                grid.CellFormatting -= Grid_CellFormatting;
                grid.CellPainting -= Grid_CellPainting;
                grid.CellBeginEdit -= Grid_CellBeginEdit;
                grid.CellEndEdit -= Grid_CellEndEdit;
                grid.CellValueChanged -= Grid_CellValueChanged;
                grid.CurrentCellDirtyStateChanged -= Grid_CurrentCellDirtyStateChanged;
                grid.CellContentClick -= Grid_CellContentClick;
                grid.ColumnWidthChanged -= Grid_ColumnWidthChanged;
                grid.Scroll -= Grid_Scroll;
                var strip = Host.NewRowGrid;
                strip.CellFormatting -= Grid_CellFormatting;
                strip.CellBeginEdit -= Grid_CellBeginEdit;
                strip.CellValueChanged -= NewRow_CellValueChanged;
                strip.CurrentCellDirtyStateChanged -= Grid_CurrentCellDirtyStateChanged;
                strip.CellContentClick -= Grid_CellContentClick;
                strip.DataError -= Grid_DataError;
                strip.Columns.Clear();
                strip.Visible = false;
                grid.RowLeave -= Grid_RowLeave;
                grid.MouseUp -= Grid_MouseUp;
                grid.DataError -= Grid_DataError;
                _rebinding = true;
                try
                {
                    grid.DataSource = null;
                    grid.Columns.Clear();
                }
                finally { _rebinding = false; }
            }
            foreach (var column in Columns) column.GridViewColumn = null;
            base.Detach();
        }

        /// <summary>Makes the columns (when the view has none) and binds the DataGridView to the data source.</summary>
        internal override void OnDataSourceChanged()
        {
            var grid = Grid;
            if (grid == null) return;
            _rebinding = true;
            try
            {
                grid.DataSource = null;
                if (Columns.Count == 0) PopulateColumns();
                RebuildGridColumns();
                grid.DataSource = Binding;
            }
            finally { _rebinding = false; }
            _editedRow = -1;
            ApplyOptions();
            ApplyFilter();
        }

        internal override void OnListChanged(ListChangedEventArgs e)
        {
            // The DataGridView remakes its rows after this handler: filter them once it is done.
            var grid = Grid;
            if (!string.IsNullOrEmpty(_activeFilterString) && grid != null && grid.IsHandleCreated) grid.BeginInvoke((Action)ApplyFilter);
            if (e.ListChangedType == ListChangedType.Reset || e.ListChangedType == ListChangedType.PropertyDescriptorChanged)
            {
                var properties = ItemProperties();
                // Columns made before the list had items get bound to their fields once it has them.
                bool unbound = Columns.Any(c => c.GridViewColumn?.DataPropertyName == "" && properties?.Find(c.FieldName ?? "", false) != null);
                if (properties != null && properties.Count > 0 && (Columns.Count == 0 || unbound))
                {
                    _rebinding = true;
                    try
                    {
                        if (Columns.Count == 0) PopulateColumns();
                        RebuildGridColumns();
                    }
                    finally { _rebinding = false; }
                }
            }
        }

        /// <summary>One visible column per public readable property of the items (lists of children excepted).</summary>
        private void PopulateColumns()
        {
            var properties = ItemProperties();
            if (properties == null) return;
            SuspendColumnSync();
            try
            {
                foreach (PropertyDescriptor property in properties)
                {
                    var type = property.PropertyType;
                    if (type != typeof(string) && type != typeof(byte[]) && typeof(IEnumerable).IsAssignableFrom(type)) continue;
                    Columns.Add(new GridColumn { FieldName = property.Name, Caption = property.DisplayName == property.Name ? null : property.DisplayName, Visible = true });
                }
            }
            finally { ResumeColumnSync(); }
        }

        internal void SuspendColumnSync() => _syncSuspended++;

        internal void ResumeColumnSync()
        {
            if (_syncSuspended > 0 && --_syncSuspended == 0) RebuildGridColumns();
        }

        /// <summary>Replaces the DataGridView's columns with one per GridColumn.</summary>
        internal void RebuildGridColumns()
        {
            var grid = Grid;
            if (grid == null || _syncSuspended > 0) return;
            bool wasRebinding = _rebinding;
            _rebinding = true;
            try
            {
                if (grid.IsCurrentCellInEditMode) grid.CancelEdit();
                var properties = ItemProperties();
                grid.Columns.Clear();
                foreach (var column in Columns)
                {
                    var property = string.IsNullOrEmpty(column.FieldName) ? null : properties?.Find(column.FieldName, false);
                    column.GridViewColumn = column.CreateGridViewColumn(property);
                    grid.Columns.Add(column.GridViewColumn);
                }
                BuildNewRowStrip();
            }
            finally { _rebinding = wasRebinding; }
        }

        /// <summary>The new-item row is a one-row DataGridView under the grid with the same columns (unbound).</summary>
        private void BuildNewRowStrip()
        {
            var grid = Grid;
            var strip = Host.NewRowGrid;
            if (strip.IsCurrentCellInEditMode) strip.CancelEdit();
            strip.Rows.Clear();
            strip.Columns.Clear();
            foreach (DataGridViewColumn source in grid.Columns)
            {
                var copy = (DataGridViewColumn)source.Clone();
                copy.DataPropertyName = "";
                copy.Tag = source.Tag;
                copy.Width = source.Width;
                copy.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                if (copy is DataGridViewButtonColumn) copy.ReadOnly = true;
                strip.Columns.Add(copy);
            }
            if (strip.Columns.Count > 0)
            {
                strip.Rows.Add();
                strip.Rows[0].HeaderCell.Value = "*";
            }
            strip.Height = strip.RowTemplate.Height + 3;
            ApplyOptions();
        }

        /// <summary>Makes the new-item strip follow a change of a column's look or editor.</summary>
        internal void SyncNewRowStrip()
        {
            if (Grid != null && _syncSuspended == 0) BuildNewRowStrip();
        }

        private bool NewRowStripActive => Host != null && Host.NewRowGrid.Visible && Host.NewRowGrid.Rows.Count > 0;

        private void FocusNewRowStrip(int columnIndex)
        {
            var strip = Host.NewRowGrid;
            if (columnIndex < 0 || columnIndex >= strip.Columns.Count || !strip.Columns[columnIndex].Visible)
                columnIndex = strip.Columns.GetFirstColumn(DataGridViewElementStates.Visible)?.Index ?? -1;
            if (columnIndex < 0) return;
            strip.Focus();
            RunSafely(() => strip.CurrentCell = strip.Rows[0].Cells[columnIndex]);
        }

        private void Grid_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            var strip = Host?.NewRowGrid;
            if (strip != null && e.Column.Index < strip.Columns.Count) strip.Columns[e.Column.Index].Width = e.Column.Width;
        }

        private void Grid_Scroll(object sender, ScrollEventArgs e)
        {
            var strip = Host?.NewRowGrid;
            if (strip != null && e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
                RunSafely(() => strip.HorizontalScrollingOffset = Grid.HorizontalScrollingOffset);
        }

        /// <summary>
        /// The user typed into the new-item row: add an item (InitNewRow fills its defaults), copy the typed values
        /// into it, clear the strip and go on editing the new row in the grid.
        /// </summary>
        private void NewRow_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            var strip = Host?.NewRowGrid;
            if (_rebinding || _committingNewRow || strip == null || e.RowIndex != 0 || e.ColumnIndex < 0) return;
            var value = strip.Rows[0].Cells[e.ColumnIndex].Value;
            if (value == null || value is DBNull || (value is string text && text.Length == 0)) return;
            int columnIndex = e.ColumnIndex;
            _committingNewRow = true;
            if (strip.IsHandleCreated) strip.BeginInvoke((Action)(() => CommitNewRow(columnIndex)));
            else CommitNewRow(columnIndex);
        }

        private void CommitNewRow(int editedColumnIndex)
        {
            var grid = Grid;
            var strip = Host?.NewRowGrid;
            try
            {
                if (grid == null || strip == null || strip.Rows.Count == 0) return;
                if (grid.CurrentCell != null && !ValidateLeavingRow(grid.CurrentCell.RowIndex)) return;
                if (strip.IsCurrentCellInEditMode) strip.EndEdit();
                var typed = new List<KeyValuePair<GridColumn, object>>();
                foreach (DataGridViewCell cell in strip.Rows[0].Cells)
                {
                    if (!(cell.OwningColumn.Tag is GridColumn column) || cell is DataGridViewButtonCell) continue;
                    var value = cell.Value;
                    if (value == null || value is DBNull || (value is string text && text.Length == 0)) continue;
                    typed.Add(new KeyValuePair<GridColumn, object>(column, value));
                    cell.Value = null;
                }
                int handle = AddItem();
                if (handle < 0) return;
                foreach (var pair in typed) SetRowCellValue(handle, pair.Key, pair.Value);
                _editedRow = handle;
                grid.Focus();
                int next = editedColumnIndex; // go on editing in the same cell, now of the new row
                if (handle < grid.Rows.Count && next >= 0 && next < grid.Columns.Count)
                {
                    _returning = true; // the row being left was validated above
                    try { MoveTo(handle, next); }
                    finally { _returning = false; }
                }
            }
            finally { _committingNewRow = false; }
        }

        internal void InvalidateGrid() => Grid?.Invalidate();

        /// <summary>Copies the option groups onto the DataGridView.</summary>
        internal void ApplyOptions()
        {
            var grid = Grid;
            if (grid == null) return;
            bool editable = OptionsBehavior.Editable && !OptionsBehavior.ReadOnly;
            grid.ReadOnly = !editable;
            foreach (var column in Columns)
                if (column.GridViewColumn != null && !column.OptionsColumn.AllowEdit) column.GridViewColumn.ReadOnly = true;
            var strip = Host.NewRowGrid;
            strip.Visible = editable && OptionsView.NewItemRowPosition != NewItemRowPosition.None
                            && Binding != null && Binding.AllowNew && strip.Columns.Count > 0;
            strip.RowHeadersVisible = OptionsView.ShowIndicator;
            strip.RowHeadersWidth = grid.RowHeadersWidth;
            grid.MultiSelect = OptionsSelection.MultiSelect;
            grid.RowHeadersVisible = OptionsView.ShowIndicator;
            grid.AutoSizeColumnsMode = OptionsView.ColumnAutoWidth ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
            if (OptionsView.ColumnHeaderAutoHeight == DefaultBoolean.True)
            {
                grid.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.True;
                grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            }
            else if (_columnPanelRowHeight > 0)
            {
                grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.EnableResizing;
                grid.ColumnHeadersHeight = Math.Max(4, _columnPanelRowHeight);
            }
        }

        private void ApplyAppearance()
        {
            var grid = Grid;
            if (grid == null) return;
            var row = Appearance.Row;
            if (row.ForeColor != Color.Empty) grid.DefaultCellStyle.ForeColor = row.ForeColor;
            if (row.BackColor != Color.Empty) grid.DefaultCellStyle.BackColor = row.BackColor;
            if (row.Font != null) grid.DefaultCellStyle.Font = row.Font;
            var header = Appearance.HeaderPanel;
            if (header.ForeColor != Color.Empty || header.BackColor != Color.Empty || header.Font != null)
                grid.EnableHeadersVisualStyles = false;
            header.ApplyTo(grid.ColumnHeadersDefaultCellStyle, null);
            grid.Invalidate();
        }

        #endregion

        #region DataGridView events

        private void Grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            var grid = sender as DataGridView;
            if (grid == null || Host == null || e.RowIndex < 0 || e.ColumnIndex < 0) return;
            if (!(grid.Columns[e.ColumnIndex].Tag is GridColumn column)) return;
            int handle = grid == Host.NewRowGrid ? GridControl.NewItemRowHandle : e.RowIndex;
            object value = e.Value;

            if (grid.Columns[e.ColumnIndex] is DataGridViewComboBoxColumn && column.ColumnEdit is RepositoryItemLookUpEdit lookUp)
            {
                e.Value = lookUp.DisplayTextOf(value);
                e.FormattingApplied = true;
            }
            else if (grid.Columns[e.ColumnIndex] is DataGridViewTextBoxColumn)
            {
                bool replaced = column.DisplayFormat.TryFormat(value, out var text);
                if (CustomColumnDisplayText != null)
                {
                    var shown = replaced ? text : DefaultText(value, e.CellStyle);
                    var args = new CustomColumnDisplayTextEventArgs(handle, column, value, shown);
                    CustomColumnDisplayText(this, args);
                    if (replaced || args.DisplayText != shown)
                    {
                        text = args.DisplayText;
                        replaced = true;
                    }
                }
                if (replaced)
                {
                    e.Value = text ?? "";
                    e.FormattingApplied = true;
                }
            }

            var font = e.CellStyle.Font ?? grid.Font;
            if (RowCellStyle != null)
            {
                var appearance = new AppearanceObject(font);
                RowCellStyle(this, new RowCellStyleEventArgs(handle, column, value, appearance));
                appearance.ApplyTo(e.CellStyle, font);
            }
            // CustomDrawCell is raised here from cell formatting, and only the appearance a
            // handler sets is used, so a handler cannot draw the cell or mark it handled.
            // DevExpress raises CustomDrawCell while painting and gives the handler the cell's
            // bounds and graphics to draw with.
            if (CustomDrawCell != null)
            {
                var appearance = new AppearanceObject(font);
                CustomDrawCell(this, new RowCellCustomDrawEventArgs(handle, column, value, appearance));
                appearance.ApplyTo(e.CellStyle, font);
            }
            if (column.HasFormatConditionContext && handle >= 0)
            {
                var appearance = new AppearanceObject(font);
                column.RaiseFormatConditionContext(this, new FormatConditionContextEventArgs(handle, column, appearance));
                appearance.ApplyTo(e.CellStyle, font);
            }
        }

        /// <summary>Draws the image of a button cell whose editor button has one.</summary>
        private void Grid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            var grid = Grid;
            if (grid == null || e.RowIndex < 0 || e.ColumnIndex < 0) return;
            if (!(grid.Columns[e.ColumnIndex].Tag is GridColumn column) || !(column.ColumnEdit is RepositoryItemButtonEdit edit)) return;
            var image = edit.FirstButton?.ShownImage;
            if (image == null) return;
            e.Paint(e.CellBounds, DataGridViewPaintParts.All & ~DataGridViewPaintParts.ContentForeground);
            var bounds = e.CellBounds;
            bounds.Inflate(-4, -4);
            if (bounds.Width > 0 && bounds.Height > 0)
            {
                float scale = Math.Min(1f, Math.Min((float)bounds.Width / image.Width, (float)bounds.Height / image.Height));
                int width = Math.Max(1, (int)(image.Width * scale)), height = Math.Max(1, (int)(image.Height * scale));
                e.Graphics.DrawImage(image, bounds.Left + (bounds.Width - width) / 2, bounds.Top + (bounds.Height - height) / 2, width, height);
            }
            e.Handled = true;
        }

        private void Grid_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (ShowingEditor != null)
            {
                var args = new CancelEventArgs();
                ShowingEditor(this, args);
                if (args.Cancel) { e.Cancel = true; return; }
            }
            if (sender == Grid && e.RowIndex != _editedRow) RememberRow(GetRow(e.RowIndex));
        }

        /// <summary>Editing starts on a row: keep its values, for an ignored invalid row to go back to.</summary>
        private void RememberRow(object row)
        {
            _rowBeforeEdit = row;
            _valuesBeforeEdit = ItemProperties()?.Cast<PropertyDescriptor>()
                .Select(p => new KeyValuePair<PropertyDescriptor, object>(p, p.GetValue(row))).ToList();
        }

        /// <summary>An invalid row is ignored: a row added since is removed, an edited row gets its values from before the edit back.</summary>
        private void DiscardRowChanges(object row)
        {
            var binding = Binding;
            if (row == null || row != _rowBeforeEdit || binding == null) return;
            _rowBeforeEdit = null;
            if (_valuesBeforeEdit == null)
            {
                int index = binding.IndexOf(row);
                if (index >= 0) binding.RemoveAt(index);
                if (!(binding.List is IBindingList)) RunSafely(() => binding.ResetBindings(false));
                return;
            }
            foreach (var pair in _valuesBeforeEdit)
                if (!pair.Key.IsReadOnly) pair.Key.SetValue(row, pair.Value);
            RefreshRow(binding.IndexOf(row));
        }

        private void Grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            var grid = Grid;
            if (grid != null && e.RowIndex >= 0 && e.RowIndex < grid.Rows.Count && e.ColumnIndex >= 0)
                grid.Rows[e.RowIndex].Cells[e.ColumnIndex].ErrorText = "";
        }

        private void Grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            var grid = Grid;
            if (_rebinding || _settingCell || grid == null || e.RowIndex < 0 || e.ColumnIndex < 0) return;
            _editedRow = e.RowIndex;
            var column = grid.Columns[e.ColumnIndex].Tag as GridColumn;
            int handle = e.RowIndex;
            object value = e.RowIndex < grid.Rows.Count ? grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value : null;
            CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(handle, column, value));
        }

        /// <summary>A ticked check box is saved at once, as the DevExpress grid does.</summary>
        private void Grid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            var grid = sender as DataGridView;
            if (grid != null && grid.IsCurrentCellDirty && grid.CurrentCell is DataGridViewCheckBoxCell)
                grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        /// <summary>A button cell, of a row or of the new-item row, focuses its row and raises its editor's button events.</summary>
        private void Grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            var grid = sender as DataGridView;
            if (grid == null || Host == null || e.RowIndex < 0 || e.ColumnIndex < 0) return;
            if (grid.Columns[e.ColumnIndex].Tag is GridColumn column && column.ColumnEdit is RepositoryItemButtonEdit edit)
            {
                if (grid == Host.NewRowGrid) FocusNewRowStrip(e.ColumnIndex);
                else if (grid.CurrentCell == null || grid.CurrentCell.RowIndex != e.RowIndex) MoveTo(e.RowIndex, e.ColumnIndex);
                edit.RaiseButton(this);
            }
        }

        /// <summary>A click on a row's indicator focuses that row, as it selects it.</summary>
        private void Grid_MouseUp(object sender, MouseEventArgs e)
        {
            var hit = Grid.HitTest(e.X, e.Y);
            if (hit.Type == DataGridViewHitTestType.RowHeader && hit.RowIndex >= 0) FocusedRowHandle = hit.RowIndex;
        }

        /// <summary>
        /// The user left an edited row: raise ValidateRow, and when the row failed (and is not ignored) go back to it.
        /// (RowLeave is used because Mono's DataGridView raises no RowValidating.)
        /// </summary>
        private void Grid_RowLeave(object sender, DataGridViewCellEventArgs e)
        {
            var grid = Grid;
            if (_rebinding || _returning || grid == null || e.RowIndex != _editedRow) return;
            if (ValidateLeavingRow(e.RowIndex, duringMove: true)) return;
            int row = e.RowIndex, column = Math.Max(0, e.ColumnIndex);
            if (!grid.IsHandleCreated) return;
            grid.BeginInvoke((Action)(() =>
            {
                _returning = true;
                try { if (row < grid.Rows.Count) MoveTo(row, column); }
                finally { _returning = false; }
            }));
        }

        /// <summary>Raises ValidateRow for an edited row; on failure raises InvalidRowException and applies its ExceptionMode. True: the row may be left.</summary>
        private bool ValidateLeavingRow(int rowIndex, bool duringMove = false)
        {
            var grid = Grid;
            if (grid == null || rowIndex != _editedRow || rowIndex >= RowCount) return true;
            if (_showingError) return false;
            var row = GetRow(rowIndex);
            var args = new ValidateRowEventArgs(rowIndex, row);
            ValidateRow?.Invoke(this, args);
            if (args.Valid) { _editedRow = -1; _rowBeforeEdit = null; return true; }

            var failure = new InvalidRowExceptionEventArgs(rowIndex, row, args.ErrorText);
            InvalidRowException?.Invoke(this, failure);
            switch (failure.ExceptionMode)
            {
                case ExceptionMode.Ignore:
                    _editedRow = -1;
                    // While the DataGridView itself moves to another row, its rows change once the move is done.
                    if (duringMove && grid.IsHandleCreated) grid.BeginInvoke((Action)(() => DiscardRowChanges(row)));
                    else DiscardRowChanges(row);
                    return true;
                case ExceptionMode.NoAction:
                    return false;
                case ExceptionMode.ThrowException:
                    throw new InvalidOperationException(failure.ErrorText);
                default:
                    ShowRowError(failure);
                    return false;
            }
        }

        private void ShowRowError(InvalidRowExceptionEventArgs failure)
        {
            var grid = Grid;
            void Show()
            {
                _showingError = true;
                try { MessageBox.Show(grid?.FindForm(), failure.ErrorText, failure.WindowCaption, MessageBoxButtons.OK, MessageBoxIcon.Error); }
                finally { _showingError = false; }
            }
            if (grid != null && grid.IsHandleCreated) grid.BeginInvoke((Action)Show);
            else Show();
        }

        /// <summary>Bad display values are ignored; a value that cannot be stored is marked on the cell and kept in the editor.</summary>
        private void Grid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            e.ThrowException = false;
            var grid = sender as DataGridView;
            bool storing = (e.Context & (DataGridViewDataErrorContexts.Commit | DataGridViewDataErrorContexts.Parsing)) != 0
                           && (e.Context & DataGridViewDataErrorContexts.Display) == 0;
            if (storing && grid != null && e.RowIndex >= 0 && e.RowIndex < grid.Rows.Count && e.ColumnIndex >= 0 && grid.IsCurrentCellInEditMode)
            {
                grid.Rows[e.RowIndex].Cells[e.ColumnIndex].ErrorText = e.Exception?.Message ?? "Invalid value";
                e.Cancel = true;
            }
            else e.Cancel = false;
        }

        #endregion

        #region Helpers

        private static int HandleToRowIndex(int rowHandle) => rowHandle == GridControl.NewItemRowHandle ? -1 : rowHandle;

        private int FirstVisibleColumnIndex()
        {
            var grid = Grid;
            // (Mono's GetFirstColumn finds no column once some are hidden.)
            var column = grid?.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).FirstOrDefault();
            return column?.Index ?? -1;
        }

        private PropertyDescriptorCollection ItemProperties()
        {
            try { return Binding?.GetItemProperties(null); }
            catch (Exception) { return null; }
        }

        private PropertyDescriptor FindProperty(string fieldName) =>
            string.IsNullOrEmpty(fieldName) ? null : ItemProperties()?.Find(fieldName, false);

        private DataGridViewCell UnboundCell(int rowHandle, GridColumn column)
        {
            var grid = Grid;
            int index = HandleToRowIndex(rowHandle);
            if (grid == null || column.GridViewColumn == null || column.GridViewColumn.DataGridView != grid || index < 0 || index >= grid.Rows.Count) return null;
            return grid.Rows[index].Cells[column.GridViewColumn.Index];
        }

        private void MoveTo(int rowIndex, int columnIndex)
        {
            var grid = Grid;
            var current = grid.CurrentCell;
            if (!_returning && current != null && current.RowIndex != rowIndex && !ValidateLeavingRow(current.RowIndex)) return;
            void Move()
            {
                if (rowIndex >= grid.Rows.Count || columnIndex >= grid.Columns.Count || !grid.Columns[columnIndex].Visible) return;
                grid.CurrentCell = grid.Rows[rowIndex].Cells[columnIndex];
                if (!grid.MultiSelect)
                {
                    grid.ClearSelection();
                    grid.Rows[rowIndex].Selected = true;
                }
            }
            try { Move(); }
            catch (InvalidOperationException)
            {
                // The DataGridView refuses to move while it is itself moving (e.g. during InitNewRow): move once it is done.
                if (grid.IsHandleCreated) grid.BeginInvoke((Action)(() => RunSafely(Move)));
            }
        }

        private static void RunSafely(Action action)
        {
            try { action(); }
            catch (InvalidOperationException) { }
        }

        private static string DefaultText(object value, DataGridViewCellStyle style)
        {
            if (value == null || value is DBNull) return "";
            if (value is IFormattable formattable && !string.IsNullOrEmpty(style.Format))
                return formattable.ToString(style.Format, style.FormatProvider ?? CultureInfo.CurrentCulture);
            return value.ToString();
        }

        private static object ConvertTo(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
            {
                if (type == typeof(object) || !type.IsValueType || Nullable.GetUnderlyingType(type) != null) return value is DBNull && type == typeof(object) ? value : null;
                return Activator.CreateInstance(type);
            }
            if (type.IsInstanceOfType(value)) return value;
            try
            {
                if (target.IsEnum) return value is string name ? Enum.Parse(target, name) : Enum.ToObject(target, value);
                if (target == typeof(Guid) && value is string guid) return Guid.Parse(guid);
                return Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                return value;
            }
        }

        #endregion
    }
}
