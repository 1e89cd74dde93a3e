// Stand-in for DevExpress built on WinForms: DevExpress.XtraGrid.Columns; each GridColumn becomes one DataGridView column.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid.Columns
{
    /// <summary>
    /// This stub keeps only AllowEdit and FixedWidth, each of which redraws the column when set,
    /// unlike DevExpress, whose OptionsColumn has many more options such as ReadOnly, AllowFocus
    /// and AllowSort.
    /// </summary>
    public class OptionsColumn
    {
        private readonly GridColumn _owner;
        private bool _allowEdit = true, _fixedWidth;

        internal OptionsColumn(GridColumn owner) { _owner = owner; }

        public bool AllowEdit { get => _allowEdit; set { _allowEdit = value; _owner.OnLookChanged(); } }
        public bool FixedWidth { get => _fixedWidth; set { _fixedWidth = value; _owner.OnLookChanged(); } }
    }

    /// <summary>Raised for each cell of the column as it is painted; Appearance colours the cell.</summary>
    public class FormatConditionContextEventArgs : EventArgs
    {
        public FormatConditionContextEventArgs(int dataSourceIndex, GridColumn column, AppearanceObject appearance)
        {
            DataSourceIndex = dataSourceIndex;
            Column = column;
            Appearance = appearance;
        }

        public int DataSourceIndex { get; }
        public GridColumn Column { get; }
        public bool HighPriority { get; set; }
        public AppearanceObject Appearance { get; }
    }

    public delegate void FormatConditionContextEventHandler(object sender, FormatConditionContextEventArgs e);

    /// <summary>A lookup's cell: the chosen entry's ValueMember is stored (Mono's combo box cell would store the shown text).</summary>
    internal class LookUpCell : DataGridViewComboBoxCell
    {
        public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
        {
            if ((OwningColumn?.Tag as GridColumn)?.ColumnEdit is RepositoryItemLookUpEdit lookUp)
                foreach (var item in lookUp.ListItems())
                    if (lookUp.GetDisplayText(item) == Convert.ToString(formattedValue))
                        return string.IsNullOrEmpty(lookUp.ValueMember) ? item : TypeDescriptor.GetProperties(item).Find(lookUp.ValueMember, true)?.GetValue(item);
            return base.ParseFormattedValue(formattedValue, cellStyle, formattedValueTypeConverter, valueTypeConverter);
        }
    }

    /// <summary>
    /// A grid column bound to FieldName (a property of the row, or unbound when there is none). A new column is
    /// hidden until Visible is set; columns the grid makes from the data source are visible.
    /// </summary>
    public class GridColumn
    {
        private string _fieldName = "", _caption;
        private bool _visible;
        private int _width = 75;
        private RepositoryItem _columnEdit;

        public GridColumn()
        {
            OptionsColumn = new OptionsColumn(this);
            DisplayFormat.Changed += (s, e) => View?.InvalidateGrid();
            AppearanceCell.Changed += (s, e) => OnLookChanged();
        }

        public string Name { get; set; }
        public string FieldName { get => _fieldName; set { _fieldName = value ?? ""; OnStructureChanged(); } }
        public string Caption { get => _caption; set { _caption = value; OnLookChanged(); } }
        /// <summary>
        /// Here Visible is only a flag with no VisibleIndex beside it, unlike DevExpress, where
        /// showing or hiding a column also sets its VisibleIndex.
        /// </summary>
        public bool Visible { get => _visible; set { _visible = value; OnLookChanged(); } }

        public int Width
        {
            get => GridViewColumn?.Width ?? _width;
            set { _width = Math.Max(2, value); OnLookChanged(); }
        }

        public Type UnboundDataType { get; set; }
        public OptionsColumn OptionsColumn { get; }
        public AppearanceObject AppearanceCell { get; } = new AppearanceObject();
        public FormatInfo DisplayFormat { get; } = new FormatInfo();

        /// <summary>The editor of the column's cells: check edit, lookup or button edit change the cell kind.</summary>
        public RepositoryItem ColumnEdit
        {
            get => _columnEdit;
            set
            {
                if (ReferenceEquals(_columnEdit, value)) return;
                if (_columnEdit != null) _columnEdit.Changed -= ColumnEdit_Changed;
                _columnEdit = value;
                if (_columnEdit != null) _columnEdit.Changed += ColumnEdit_Changed;
                OnStructureChanged();
            }
        }

        public event FormatConditionContextEventHandler FormatConditionContext;

        /// <summary>The view that holds the column.</summary>
        public GridView View { get; internal set; }

        internal DataGridViewColumn GridViewColumn { get; set; }

        internal bool HasFormatConditionContext => FormatConditionContext != null;

        internal void RaiseFormatConditionContext(object sender, FormatConditionContextEventArgs e) => FormatConditionContext?.Invoke(sender, e);

        internal string ShownCaption => string.IsNullOrEmpty(_caption) ? SplitWords(_fieldName) : _caption;

        internal void OnStructureChanged() => View?.RebuildGridColumns();

        internal void OnLookChanged()
        {
            if (GridViewColumn == null) return;
            ApplyTo(GridViewColumn);
            View?.SyncNewRowStrip();
        }

        private void ColumnEdit_Changed(object sender, EventArgs e)
        {
            switch (GridViewColumn)
            {
                case DataGridViewComboBoxColumn combo when _columnEdit is RepositoryItemLookUpEdit lookUp:
                    lookUp.ApplyTo(combo);
                    break;
                case DataGridViewCheckBoxColumn check when _columnEdit is RepositoryItemCheckEdit checkEdit:
                    ApplyCheck(check, checkEdit);
                    break;
                case DataGridViewButtonColumn button when _columnEdit is RepositoryItemButtonEdit buttonEdit:
                    button.Text = buttonEdit.FirstButton?.ShownText ?? "";
                    break;
                default:
                    OnStructureChanged();
                    return;
            }
            View?.SyncNewRowStrip();
            View?.InvalidateGrid();
        }

        private static void ApplyCheck(DataGridViewCheckBoxColumn column, RepositoryItemCheckEdit edit)
        {
            column.TrueValue = edit.ValueChecked ?? true;
            column.FalseValue = edit.ValueUnchecked ?? false;
        }

        /// <summary>Makes the DataGridView column for this grid column; property is the bound property or null.</summary>
        internal DataGridViewColumn CreateGridViewColumn(PropertyDescriptor property)
        {
            DataGridViewColumn column;
            var type = property?.PropertyType ?? UnboundDataType;
            switch (_columnEdit)
            {
                case RepositoryItemCheckEdit checkEdit:
                    var check = new DataGridViewCheckBoxColumn();
                    ApplyCheck(check, checkEdit);
                    column = check;
                    break;
                case RepositoryItemLookUpEdit lookUp:
                    var combo = new DataGridViewComboBoxColumn { CellTemplate = new LookUpCell(), DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing, FlatStyle = FlatStyle.Flat };
                    lookUp.ApplyTo(combo);
                    column = combo;
                    break;
                case RepositoryItemButtonEdit buttonEdit:
                    column = new DataGridViewButtonColumn
                    {
                        Text = buttonEdit.FirstButton?.ShownText ?? "",
                        UseColumnTextForButtonValue = property == null || buttonEdit.TextEditStyle == TextEditStyles.HideTextEditor
                    };
                    break;
                default:
                    if (type == typeof(bool) || type == typeof(bool?))
                        column = new DataGridViewCheckBoxColumn { ThreeState = type == typeof(bool?) };
                    else if (type != null && typeof(Image).IsAssignableFrom(type))
                        column = new DataGridViewImageColumn { ImageLayout = DataGridViewImageCellLayout.Zoom, DefaultCellStyle = { NullValue = null } };
                    else
                        column = new DataGridViewTextBoxColumn();
                    break;
            }
            column.Name = _fieldName;
            column.DataPropertyName = property?.Name ?? "";
            if (property == null && UnboundDataType != null) column.ValueType = UnboundDataType;
            column.Tag = this;
            ApplyTo(column);
            return column;
        }

        internal void ApplyTo(DataGridViewColumn column)
        {
            column.HeaderText = ShownCaption;
            column.Visible = _visible;
            column.Width = _width;
            column.FillWeight = Math.Max(1, Math.Min(_width, 1000));
            AppearanceCell.ApplyTo(column.DefaultCellStyle, null);
            if (OptionsColumn.FixedWidth)
            {
                column.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                column.Resizable = DataGridViewTriState.False;
            }
            else
            {
                column.AutoSizeMode = DataGridViewAutoSizeColumnMode.NotSet;
                column.Resizable = DataGridViewTriState.NotSet;
            }
            try { column.ReadOnly = !OptionsColumn.AllowEdit; }
            catch (InvalidOperationException) { /* bound to a read-only property: stays read-only */ }
        }

        /// <summary>"GroupId" → "Group Id".</summary>
        internal static string SplitWords(string name)
        {
            if (string.IsNullOrEmpty(name)) return "";
            var text = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (c == '_') { text.Append(' '); continue; }
                if (i > 0 && char.IsUpper(c) && (char.IsLower(name[i - 1]) || (i + 1 < name.Length && char.IsLower(name[i + 1]) && char.IsUpper(name[i - 1]))))
                    text.Append(' ');
                text.Append(c);
            }
            return text.ToString().Replace("  ", " ").Trim();
        }
    }

    /// <summary>The columns of a view; the string indexer finds a column by field name (or name), or gives null.</summary>
    public class GridColumnCollection : Collection<GridColumn>
    {
        private readonly GridView _view;

        internal GridColumnCollection(GridView view) { _view = view; }

        public GridColumn this[string fieldName] => ColumnByFieldName(fieldName) ?? this.FirstOrDefault(c => c.Name == fieldName);

        public GridColumn ColumnByFieldName(string fieldName) => this.FirstOrDefault(c => string.Equals(c.FieldName, fieldName, StringComparison.Ordinal));

        public void AddRange(GridColumn[] columns)
        {
            _view.SuspendColumnSync();
            try { foreach (var column in columns) Add(column); }
            finally { _view.ResumeColumnSync(); }
        }

        protected override void InsertItem(int index, GridColumn item)
        {
            item.View = _view;
            base.InsertItem(index, item);
            _view.RebuildGridColumns();
        }

        protected override void RemoveItem(int index)
        {
            this[index].View = null;
            base.RemoveItem(index);
            _view.RebuildGridColumns();
        }

        protected override void SetItem(int index, GridColumn item)
        {
            this[index].View = null;
            item.View = _view;
            base.SetItem(index, item);
            _view.RebuildGridColumns();
        }

        protected override void ClearItems()
        {
            foreach (var column in this) column.View = null;
            base.ClearItems();
            _view.RebuildGridColumns();
        }
    }
}
