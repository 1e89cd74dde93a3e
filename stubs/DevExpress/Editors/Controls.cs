// Stand-in for DevExpress built on WinForms: DevExpress.XtraEditors.Controls (editor buttons, lookup columns, radio items, enums).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace DevExpress.XtraEditors.Controls
{
    /// <summary>
    /// Plain holders for editor button, lookup column and radio item settings. The button and radio
    /// item collections raise an internal Changed event after every insert, remove, replace or
    /// clear. AddRange adds straight to the inner list, so it raises Changed once for the whole
    /// batch.
    /// </summary>
    public enum ButtonPredefines { Glyph, Ellipsis, Combo, DropDown, Plus, Minus, Delete, OK, Close, Search, Clear }

    /// <summary>What the grid does with a row that failed ValidateRow.</summary>
    public enum ExceptionMode { DisplayError, ThrowException, NoAction, Ignore }

    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }

    public enum ShowDropDown { Never, SingleClick, DoubleClick }

    public enum SearchMode { OnlyInPopup, AutoComplete, AutoFilter, AutoSuggest }

    public enum BestFitMode { None, BestFit, BestFitResizePopup }

    public enum BorderStyles { Default, NoBorder, Simple, Flat }

    public class EditorButtonImageOptions
    {
        public ImageLocation Location { get; set; }
        public Image Image { get; set; }
    }

    /// <summary>A button of a button or lookup editor; in the grid it becomes the cell's button.</summary>
    public class EditorButton
    {
        public EditorButton() : this(ButtonPredefines.Ellipsis) { }

        public EditorButton(ButtonPredefines kind) { Kind = kind; }

        public ButtonPredefines Kind { get; set; }
        public string Caption { get; set; }
        public string ToolTip { get; set; }
        public int Width { get; set; } = -1;
        public Image Image { get; set; }
        public bool Visible { get; set; } = true;
        public EditorButtonImageOptions ImageOptions { get; } = new EditorButtonImageOptions();

        internal Image ShownImage => Image ?? ImageOptions.Image;

        /// <summary>The text shown on the button: its caption, or a sign for its kind.</summary>
        internal string ShownText
        {
            get
            {
                if (!string.IsNullOrEmpty(Caption)) return Caption;
                // Each kind without a caption gets a text sign here, unlike DevExpress, which
                // draws a glyph image for predefined buttons.
                switch (Kind)
                {
                    case ButtonPredefines.Plus: return "+";
                    case ButtonPredefines.Minus: return "-";
                    case ButtonPredefines.Delete:
                    case ButtonPredefines.Close:
                    case ButtonPredefines.Clear: return "x";
                    case ButtonPredefines.OK: return "OK";
                    case ButtonPredefines.Combo:
                    case ButtonPredefines.DropDown: return "v";
                    case ButtonPredefines.Search: return "?";
                    default: return "...";
                }
            }
        }
    }

    public class EditorButtonCollection : Collection<EditorButton>
    {
        internal event EventHandler Changed;

        protected override void InsertItem(int index, EditorButton item) { base.InsertItem(index, item); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void SetItem(int index, EditorButton item) { base.SetItem(index, item); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void ClearItems() { base.ClearItems(); Changed?.Invoke(this, EventArgs.Empty); }
    }

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button) { Button = button; }

        public EditorButton Button { get; }
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    /// <summary>A column of a lookup's drop-down list.</summary>
    public class LookUpColumnInfo
    {
        public LookUpColumnInfo() { }

        public LookUpColumnInfo(string fieldName, string caption, int width)
        {
            FieldName = fieldName;
            Caption = caption;
            Width = width;
        }

        public string FieldName { get; set; }
        public string Caption { get; set; }
        public int Width { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class LookUpColumnInfoCollection : Collection<LookUpColumnInfo> { }

    /// <summary>One choice of a RadioGroup: the value it stands for and the text shown.</summary>
    public class RadioGroupItem
    {
        public RadioGroupItem() { }

        public RadioGroupItem(object value, string description)
        {
            Value = value;
            Description = description;
        }

        public object Value { get; set; }
        public string Description { get; set; }
    }

    public class RadioGroupItemCollection : Collection<RadioGroupItem>
    {
        internal event EventHandler Changed;

        public void AddRange(RadioGroupItem[] items)
        {
            foreach (var item in items) Items.Add(item);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void InsertItem(int index, RadioGroupItem item) { base.InsertItem(index, item); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void SetItem(int index, RadioGroupItem item) { base.SetItem(index, item); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void ClearItems() { base.ClearItems(); Changed?.Invoke(this, EventArgs.Empty); }
    }
}
