// Stand-in for DevExpress built on WinForms: DevExpress.XtraEditors editors, each a plain WinForms control.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// WinForms controls standing in for DevExpress editors, each derived from the nearest WinForms
    /// control rather than from BaseEdit and keeping its own EditValue and EditValueChanged.
    /// TextEdit, CheckEdit and LookUpEdit reapply their settings whenever those settings raise
    /// Changed. RadioGroup rebuilds its buttons whenever its item list changes.
    /// </summary>
    public enum ImageLocation { Default, MiddleCenter, MiddleLeft, MiddleRight, TopCenter, BottomCenter }

    /// <summary>Base of the stand-in's own controls.</summary>
    public class BaseControl : Control { }

    /// <summary>Base of an editor that holds a value (EditValue). The editors below are WinForms controls of their own kind.</summary>
    public class BaseEdit : BaseControl
    {
        private object _editValue;

        public virtual object EditValue
        {
            get => _editValue;
            set
            {
                if (Equals(_editValue, value)) return;
                _editValue = value;
                OnEditValueChanged(EventArgs.Empty);
            }
        }

        public event EventHandler EditValueChanged;

        protected virtual void OnEditValueChanged(EventArgs e) => EditValueChanged?.Invoke(this, e);
    }

    public class XtraScrollableControl : ScrollableControl
    {
        public XtraScrollableControl() { AutoScroll = true; }
    }

    public class PanelControl : Panel
    {
        public PanelControl() { BorderStyle = BorderStyle.FixedSingle; }
    }

    public class GroupControl : GroupBox { }

    public class LabelControl : Label
    {
        public LabelControl() { AutoSize = true; }
    }

    /// <summary>A push button; as a Button it can be a form's AcceptButton or CancelButton.</summary>
    public class SimpleButton : Button { }

    public static class XtraMessageBox
    {
        /// <summary>Shows a box (owner may be null); tests put their own in its place so no box opens.</summary>
        public static Func<IWin32Window, string, string, MessageBoxButtons, MessageBoxIcon, DialogResult> ShowMessage =
            (owner, text, caption, buttons, icon) => MessageBox.Show(owner, text, caption, buttons, icon);

        /// <summary>
        /// Both overloads go through ShowMessage, which by default opens a plain WinForms
        /// MessageBox, unlike DevExpress, whose XtraMessageBox shows its own skinned dialog.
        /// </summary>
        public static DialogResult Show(string text, string caption = "", MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.None)
            => ShowMessage(null, text, caption, buttons, icon);

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            => ShowMessage(owner, text, caption, buttons, icon);
    }

    /// <summary>A one-line text editor; Properties.NullValuePrompt shows a grey hint while it is empty and not focused.</summary>
    public class TextEdit : TextBox
    {
        private readonly Label _prompt;

        public TextEdit()
        {
            _prompt = new Label { AutoSize = true, ForeColor = SystemColors.GrayText, Location = new Point(1, 1), Visible = false, Cursor = Cursors.IBeam };
            _prompt.Click += (s, e) => Focus();
            Controls.Add(_prompt);
            Properties = new RepositoryItemTextEdit();
            Properties.Changed += (s, e) => ApplyProperties();
        }

        public RepositoryItemTextEdit Properties { get; }

        /// <summary>
        /// EditValue is only the Text: a number or other object set here is turned into a string
        /// and reads back as that string, unlike DevExpress, where EditValue keeps the object that
        /// was set.
        /// </summary>
        public object EditValue { get => Text; set => Text = value == null ? "" : Convert.ToString(value); }

        public event EventHandler EditValueChanged;

        private void ApplyProperties()
        {
            UseSystemPasswordChar = Properties.UseSystemPasswordChar;
            _prompt.Text = Properties.NullValuePrompt ?? "";
            UpdatePrompt();
        }

        private void UpdatePrompt()
        {
            if (_prompt == null) return; // base constructor still running
            _prompt.BackColor = BackColor;
            _prompt.Font = Font;
            _prompt.Visible = !string.IsNullOrEmpty(_prompt.Text) && TextLength == 0 && !Focused;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            UpdatePrompt();
            EditValueChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); UpdatePrompt(); }

        protected override void OnLostFocus(EventArgs e) { base.OnLostFocus(e); UpdatePrompt(); }

        protected override void OnBackColorChanged(EventArgs e) { base.OnBackColorChanged(e); UpdatePrompt(); }
    }

    /// <summary>A multi-line text editor.</summary>
    public class MemoEdit : TextEdit
    {
        public MemoEdit()
        {
            Multiline = true;
            AcceptsReturn = true;
            ScrollBars = ScrollBars.Vertical;
        }
    }

    /// <summary>A check box; Properties.Caption sets its text.</summary>
    public class CheckEdit : CheckBox
    {
        public CheckEdit()
        {
            Properties = new RepositoryItemCheckEdit();
            Properties.Changed += (s, e) => { if (Properties.Caption != null) Text = Properties.Caption; };
        }

        public RepositoryItemCheckEdit Properties { get; }

        /// <summary>
        /// The getter always gives Checked as a bool, never ValueChecked or ValueUnchecked, and the
        /// setter ignores ValueUnchecked, unlike DevExpress, which returns the matching
        /// ValueChecked or ValueUnchecked.
        /// </summary>
        public object EditValue { get => Checked; set => Checked = value is bool b ? b : value != null && Equals(value, Properties.ValueChecked); }

        public event EventHandler EditValueChanged;

        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            EditValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A lookup shown as a ComboBox over Properties.DataSource: it shows DisplayMember and its EditValue is the
    /// ValueMember of the chosen entry (null when nothing is chosen). TextEditStyle Standard lets the user type.
    /// </summary>
    public class LookUpEdit : ComboBox
    {
        private object _editValue;
        private bool _applying;
        private object _boundSource;
        private string _boundDisplay, _boundValue;

        public LookUpEdit()
        {
            Properties = new RepositoryItemLookUpEdit();
            Properties.Changed += (s, e) => ApplyProperties();
            ApplyProperties();
        }

        public RepositoryItemLookUpEdit Properties { get; }

        public object EditValue
        {
            get => _editValue;
            set
            {
                if (Equals(_editValue, value)) { ShowEditValue(); return; }
                _editValue = value;
                ShowEditValue();
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler EditValueChanged;

        /// <summary>
        /// Only the list, members, text style, row count, best-fit width and search mode are read
        /// here; Columns, ShowHeader and the other lookup settings have no effect, unlike
        /// DevExpress, whose drop-down is a grid showing Columns.
        /// </summary>
        private void ApplyProperties()
        {
            var style = Properties.TextEditStyle == TextEditStyles.Standard ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            if (DropDownStyle != style) DropDownStyle = style;
            MaxDropDownItems = Math.Max(1, Math.Min(100, Properties.DropDownRows));
            if (Properties.BestFitWidth > 0) DropDownWidth = Math.Max(Width, Properties.BestFitWidth);
            bool suggest = style == ComboBoxStyle.DropDown && (Properties.SearchMode == SearchMode.AutoSuggest || Properties.SearchMode == SearchMode.AutoComplete);
            AutoCompleteMode = suggest ? AutoCompleteMode.SuggestAppend : AutoCompleteMode.None;
            AutoCompleteSource = suggest ? AutoCompleteSource.ListItems : AutoCompleteSource.None;

            if (ReferenceEquals(_boundSource, Properties.DataSource) && _boundDisplay == Properties.DisplayMember && _boundValue == Properties.ValueMember)
                return;
            _boundSource = Properties.DataSource;
            _boundDisplay = Properties.DisplayMember;
            _boundValue = Properties.ValueMember;
            _applying = true;
            try
            {
                DataSource = null;
                DisplayMember = _boundDisplay;
                ValueMember = _boundValue;
                if (Properties.HasBindableSource)
                {
                    try { DataSource = _boundSource; }
                    catch (ArgumentException) { ValueMember = ""; DataSource = _boundSource; }
                }
            }
            finally { _applying = false; }
            ShowEditValue();
        }

        /// <summary>Selects the entry whose value is EditValue, or none.</summary>
        private void ShowEditValue()
        {
            _applying = true;
            try
            {
                if (DataSource == null)
                {
                    Text = _editValue == null ? "" : Convert.ToString(_editValue);
                }
                else if (_editValue == null)
                {
                    SelectedIndex = -1;
                    SelectedIndex = -1;
                }
                else
                {
                    if (string.IsNullOrEmpty(ValueMember)) SelectedItem = _editValue; else SelectedValue = _editValue;
                    if (SelectedIndex >= 0 && !Equals(CurrentValue(), _editValue)) SelectedIndex = -1;
                }
            }
            catch (ArgumentException) { }
            finally { _applying = false; }
        }

        private object CurrentValue() => SelectedIndex < 0 ? null : string.IsNullOrEmpty(ValueMember) ? SelectedItem : SelectedValue;

        protected override void OnBindingContextChanged(EventArgs e)
        {
            base.OnBindingContextChanged(e);
            ShowEditValue();
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (_applying || SelectedIndex < 0) return;
            var value = CurrentValue();
            if (Equals(value, _editValue)) return;
            _editValue = value;
            EditValueChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (!_applying && Text.Length == 0 && _editValue != null && DataSource != null)
            {
                _editValue = null;
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>A date editor; it may be empty (unchecked), and then DateTime is DateTime.MinValue and EditValue null.</summary>
    public class DateEdit : DateTimePicker
    {
        public DateEdit()
        {
            Format = DateTimePickerFormat.Short;
            ShowCheckBox = true;
            Checked = false;
        }

        public DateTime DateTime
        {
            get => Checked ? Value : DateTime.MinValue;
            set
            {
                if (value < MinDate || value > MaxDate) { Checked = false; return; }
                Value = value;
                Checked = true;
            }
        }

        public object EditValue
        {
            get => Checked ? (object)Value : null;
            set => DateTime = value is DateTime date ? date : value is string text && DateTime.TryParse(text, out var parsed) ? parsed : DateTime.MinValue;
        }

        public event EventHandler EditValueChanged;

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
            EditValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A time-of-day editor.</summary>
    public class TimeEdit : DateTimePicker
    {
        public TimeEdit()
        {
            Format = DateTimePickerFormat.Time;
            ShowUpDown = true;
        }

        public object EditValue
        {
            get => Value;
            // A value that is not a DateTime within the picker's range, null included, is ignored
            // and the old time stays, unlike DevExpress, where null clears the editor.
            set { if (value is DateTime time && time >= MinDate && time <= MaxDate) Value = time; }
        }

        public event EventHandler EditValueChanged;

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
            EditValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A number editor with no practical limits.</summary>
    public class SpinEdit : NumericUpDown
    {
        public SpinEdit()
        {
            // Limits are fixed at plus or minus one trillion, unlike DevExpress, where MinValue
            // and MaxValue both left at zero mean no limit.
            Minimum = -1000000000000m;
            Maximum = 1000000000000m;
            DecimalPlaces = 2;
            Properties = new RepositoryItemSpinEdit();
        }

        public RepositoryItemSpinEdit Properties { get; }

        public object EditValue
        {
            get => Value;
            // Null and DBNull become 0 and other values are clamped into range, so EditValue is
            // never null, unlike DevExpress, which keeps null as an empty editor.
            set => Value = value == null || value is DBNull ? 0m : Math.Max(Minimum, Math.Min(Maximum, Convert.ToDecimal(value)));
        }

        public event EventHandler EditValueChanged;

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
            EditValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>An image box; EditValue takes an Image or the bytes of one.</summary>
    public class PictureEdit : PictureBox
    {
        public PictureEdit() { SizeMode = PictureBoxSizeMode.Zoom; }

        public object EditValue
        {
            get => Image;
            set
            {
                if (value is byte[] bytes && bytes.Length > 0)
                {
                    using (var stream = new MemoryStream(bytes)) Image = new Bitmap(Image.FromStream(stream));
                }
                else Image = value as Image;
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler EditValueChanged;
    }

    /// <summary>A set of radio buttons, one per Properties.Items entry; EditValue is the chosen entry's Value.</summary>
    public class RadioGroup : Panel
    {
        private object _editValue;
        private int _selectedIndex = -1;
        private bool _updating;

        public RadioGroup()
        {
            BorderStyle = BorderStyle.FixedSingle;
            Properties = new RepositoryItemRadioGroup();
            Properties.Items.Changed += (s, e) => BuildButtons();
        }

        public RepositoryItemRadioGroup Properties { get; }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (value < -1 || value >= Properties.Items.Count) value = -1;
                var newValue = value >= 0 ? Properties.Items[value].Value : null;
                bool changed = value != _selectedIndex || !Equals(newValue, _editValue);
                _selectedIndex = value;
                _editValue = newValue;
                ShowSelection();
                if (changed)
                {
                    SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
                    EditValueChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public object EditValue
        {
            get => _editValue;
            set
            {
                if (Equals(value, _editValue)) return;
                _editValue = value;
                _selectedIndex = IndexOf(value);
                ShowSelection();
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler SelectedIndexChanged;
        public event EventHandler EditValueChanged;

        private int IndexOf(object value)
        {
            for (int i = 0; i < Properties.Items.Count; i++)
                if (Equals(Properties.Items[i].Value, value)) return i;
            return -1;
        }

        private void BuildButtons()
        {
            SuspendLayout();
            Controls.Clear();
            for (int i = 0; i < Properties.Items.Count; i++)
            {
                int index = i;
                var button = new RadioButton { Text = Properties.Items[i].Description, AutoSize = false };
                button.CheckedChanged += (s, e) => { if (!_updating && button.Checked) SelectedIndex = index; };
                Controls.Add(button);
            }
            _selectedIndex = IndexOf(_editValue);
            ShowSelection();
            ResumeLayout(true);
        }

        private void ShowSelection()
        {
            _updating = true;
            for (int i = 0; i < Controls.Count; i++)
                if (Controls[i] is RadioButton button) button.Checked = i == _selectedIndex;
            _updating = false;
        }

        /// <summary>Lays the buttons out in a column when there is room, else in a row.</summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            int count = Controls.Count;
            if (count == 0) return;
            var area = ClientRectangle;
            const int rowHeight = 22;
            bool vertical = area.Height >= count * rowHeight;
            for (int i = 0; i < count; i++)
            {
                Controls[i].Bounds = vertical
                    ? new Rectangle(area.Left + 4, area.Top + i * rowHeight, Math.Max(10, area.Width - 8), rowHeight)
                    : new Rectangle(area.Left + 4 + i * area.Width / count, area.Top + Math.Max(0, (area.Height - rowHeight) / 2), Math.Max(10, area.Width / count - 4), rowHeight);
            }
        }
    }

    /// <summary>A button of a data navigator (the stand-in's navigator only keeps these settings).</summary>
    public class NavigatorButton
    {
        public string Hint { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class NavigatorButtons
    {
        public NavigatorButton Append { get; } = new NavigatorButton();
        public NavigatorButton CancelEdit { get; } = new NavigatorButton();
        public NavigatorButton Edit { get; } = new NavigatorButton();
        public NavigatorButton EndEdit { get; } = new NavigatorButton();
        public NavigatorButton First { get; } = new NavigatorButton();
        public NavigatorButton Last { get; } = new NavigatorButton();
        public NavigatorButton Next { get; } = new NavigatorButton();
        public NavigatorButton NextPage { get; } = new NavigatorButton();
        public NavigatorButton Prev { get; } = new NavigatorButton();
        public NavigatorButton PrevPage { get; } = new NavigatorButton();
        public NavigatorButton Remove { get; } = new NavigatorButton();
    }
}
