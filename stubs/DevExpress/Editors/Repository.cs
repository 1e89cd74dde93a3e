// Stand-in for DevExpress built on WinForms: DevExpress.XtraEditors.Repository (editor settings shared by editors and grid columns).
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>Settings of an editor. A change raises Changed, so the editor or grid column using it updates.</summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        private int _initCount;
        private bool _changedDuringInit;

        public string Name { get; set; }

        internal event EventHandler Changed;

        protected void OnChanged()
        {
            if (_initCount > 0) { _changedDuringInit = true; return; }
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void BeginInit() { _initCount++; }

        public void EndInit()
        {
            if (_initCount > 0 && --_initCount == 0 && _changedDuringInit)
            {
                _changedDuringInit = false;
                OnChanged();
            }
        }
    }

    public class RepositoryItemCollection : Collection<RepositoryItem>
    {
        public void AddRange(RepositoryItem[] items)
        {
            foreach (var item in items) Add(item);
        }
    }

    /// <summary>Settings of a TextEdit.</summary>
    public class RepositoryItemTextEdit : RepositoryItem
    {
        private string _nullValuePrompt;
        private bool _useSystemPasswordChar;

        public string NullValuePrompt { get => _nullValuePrompt; set { _nullValuePrompt = value; OnChanged(); } }
        public bool UseSystemPasswordChar { get => _useSystemPasswordChar; set { _useSystemPasswordChar = value; OnChanged(); } }
    }

    /// <summary>Settings of a CheckEdit; in a grid column it makes a check box column.</summary>
    public class RepositoryItemCheckEdit : RepositoryItem
    {
        private string _caption;
        private object _valueChecked, _valueUnchecked;

        public string Caption { get => _caption; set { _caption = value; OnChanged(); } }
        public string NullText { get; set; }
        public ImageCollection Images { get; set; }

        /// <summary>The value stored for a ticked box (null: true).</summary>
        public object ValueChecked { get => _valueChecked; set { _valueChecked = value; OnChanged(); } }

        /// <summary>The value stored for a cleared box (null: false).</summary>
        public object ValueUnchecked { get => _valueUnchecked; set { _valueUnchecked = value; OnChanged(); } }
    }

    /// <summary>Settings of a SpinEdit.</summary>
    public class RepositoryItemSpinEdit : RepositoryItem { }

    /// <summary>Settings of a RadioGroup: its choices.</summary>
    public class RepositoryItemRadioGroup : RepositoryItem
    {
        public RadioGroupItemCollection Items { get; } = new RadioGroupItemCollection();
    }

    /// <summary>Settings of a button editor; in a grid column it makes a button column raising ButtonClick and ButtonPressed.</summary>
    public class RepositoryItemButtonEdit : RepositoryItem
    {
        private TextEditStyles _textEditStyle;

        public RepositoryItemButtonEdit()
        {
            Buttons.Add(new EditorButton(ButtonPredefines.Ellipsis));
            Buttons.Changed += (s, e) => OnChanged();
        }

        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
        public TextEditStyles TextEditStyle { get => _textEditStyle; set { _textEditStyle = value; OnChanged(); } }
        public BorderStyles BorderStyle { get; set; }

        public event ButtonPressedEventHandler ButtonClick;
        public event ButtonPressedEventHandler ButtonPressed;

        internal EditorButton FirstButton => Buttons.FirstOrDefault(b => b.Visible) ?? Buttons.FirstOrDefault();

        internal void RaiseButton(object sender)
        {
            var args = new ButtonPressedEventArgs(FirstButton ?? new EditorButton());
            ButtonPressed?.Invoke(sender, args);
            ButtonClick?.Invoke(sender, args);
        }
    }

    /// <summary>
    /// Settings of a lookup: a list (DataSource) whose ValueMember is stored and whose DisplayMember is shown.
    /// In a grid column it makes a combo box column; a LookUpEdit shows it as a ComboBox.
    /// </summary>
    public class RepositoryItemLookUpEdit : RepositoryItem
    {
        private object _dataSource;
        private string _displayMember = "", _valueMember = "";
        private TextEditStyles _textEditStyle;
        private SearchMode _searchMode;
        private int _dropDownRows = 7;
        private int _bestFitWidth;

        public RepositoryItemLookUpEdit()
        {
            Buttons.Add(new EditorButton(ButtonPredefines.Combo));
        }

        public object DataSource { get => _dataSource; set { _dataSource = value; OnChanged(); } }
        public string DisplayMember { get => _displayMember; set { _displayMember = value ?? ""; OnChanged(); } }
        public string ValueMember { get => _valueMember; set { _valueMember = value ?? ""; OnChanged(); } }
        public TextEditStyles TextEditStyle { get => _textEditStyle; set { _textEditStyle = value; OnChanged(); } }
        public SearchMode SearchMode { get => _searchMode; set { _searchMode = value; OnChanged(); } }
        public int DropDownRows { get => _dropDownRows; set { _dropDownRows = value; OnChanged(); } }

        /// <summary>Width of the drop-down list; BestFit sets it from the widest entry.</summary>
        public int BestFitWidth { get => _bestFitWidth; set { _bestFitWidth = value; OnChanged(); } }

        public bool ShowHeader { get; set; } = true;
        public string NullText { get; set; }
        public ShowDropDown ShowDropDown { get; set; }
        public BestFitMode BestFitMode { get; set; }
        public bool AllowMouseWheel { get; set; } = true;
        public int AutoSearchColumnIndex { get; set; }
        public bool AutoHeight { get; set; } = true;
        public bool ImmediatePopup { get; set; }
        public Size PopupFormMinSize { get; set; }
        public AppearanceObject AppearanceDropDown { get; } = new AppearanceObject();
        public LookUpColumnInfoCollection Columns { get; } = new LookUpColumnInfoCollection();
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();

        public void SetValueMember(string member) => ValueMember = member;

        public void SetDisplayMember(string member) => DisplayMember = member;

        /// <summary>Records a drop-down column at the given position (clamped to the list).</summary>
        public void AddColumn(string fieldName, string caption, int width, int index)
        {
            var column = new LookUpColumnInfo(fieldName, caption, width);
            Columns.Insert(Math.Max(0, Math.Min(index, Columns.Count)), column);
            OnChanged();
        }

        /// <summary>Sizes the drop-down list to its widest display text.</summary>
        public void BestFit()
        {
            int widest = 0;
            foreach (var item in ListItems())
                widest = Math.Max(widest, TextRenderer.MeasureText(GetDisplayText(item), Control.DefaultFont).Width);
            BestFitWidth = widest > 0 ? widest + SystemInformation.VerticalScrollBarWidth + 8 : 0;
        }

        internal IEnumerable ListItems()
        {
            if (_dataSource == null) return new object[0];
            return ListBindingHelper.GetList(_dataSource) as IEnumerable ?? new object[0];
        }

        internal string GetDisplayText(object item)
        {
            if (item == null) return "";
            if (!string.IsNullOrEmpty(_displayMember))
            {
                var property = TypeDescriptor.GetProperties(item).Find(_displayMember, true);
                if (property != null) return Convert.ToString(property.GetValue(item)) ?? "";
            }
            return item.ToString();
        }

        /// <summary>The display text of the entry whose ValueMember is value ("" when there is none).</summary>
        internal string DisplayTextOf(object value)
        {
            if (value == null || value is DBNull) return NullText ?? "";
            foreach (var item in ListItems())
            {
                object itemValue = item;
                if (!string.IsNullOrEmpty(_valueMember))
                {
                    var property = TypeDescriptor.GetProperties(item).Find(_valueMember, true);
                    if (property == null) continue;
                    itemValue = property.GetValue(item);
                }
                if (Equals(itemValue, value) || (itemValue != null && itemValue.GetType().IsPrimitive && value.GetType().IsPrimitive && Convert.ToString(itemValue) == Convert.ToString(value)))
                    return GetDisplayText(item);
            }
            return "";
        }

        /// <summary>True when the data source can be handed to a WinForms list control.</summary>
        internal bool HasBindableSource => _dataSource is IList || _dataSource is IListSource;

        /// <summary>Copies the list and members onto a DataGridView combo box column.</summary>
        internal void ApplyTo(DataGridViewComboBoxColumn column)
        {
            column.MaxDropDownItems = Math.Max(1, Math.Min(100, _dropDownRows));
            if (_bestFitWidth > 0) column.DropDownWidth = Math.Max(column.Width, _bestFitWidth);
            if (ReferenceEquals(column.DataSource, _dataSource) && column.DisplayMember == _displayMember && column.ValueMember == _valueMember)
                return;
            column.DataSource = null;
            column.DisplayMember = _displayMember;
            column.ValueMember = _valueMember;
            if (HasBindableSource)
            {
                try { column.DataSource = _dataSource; }
                catch (ArgumentException) { column.ValueMember = ""; column.DataSource = _dataSource; }
            }
        }
    }
}
