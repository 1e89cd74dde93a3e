// Stand-in for DevExpress built on WinForms: shared helpers of DevExpress.Utils (appearances, images, tooltips, formats).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { Default, True, False }

    public enum HorzAlignment { Default, Near, Center, Far }

    /// <summary>Which appearance settings are in force.</summary>
    public class AppearanceOptions
    {
        private readonly AppearanceObject _owner;
        private bool _useBackColor, _useForeColor, _useFont, _useTextOptions;

        internal AppearanceOptions(AppearanceObject owner) { _owner = owner; }

        public bool UseBackColor { get => _useBackColor; set { _useBackColor = value; _owner.OnChanged(); } }
        public bool UseForeColor { get => _useForeColor; set { _useForeColor = value; _owner.OnChanged(); } }
        public bool UseFont { get => _useFont; set { _useFont = value; _owner.OnChanged(); } }
        public bool UseTextOptions { get => _useTextOptions; set { _useTextOptions = value; _owner.OnChanged(); } }
    }

    public class TextOptions
    {
        private readonly AppearanceObject _owner;
        private HorzAlignment _hAlignment;

        internal TextOptions(AppearanceObject owner) { _owner = owner; }

        public HorzAlignment HAlignment { get => _hAlignment; set { _hAlignment = value; _owner.OnChanged(); } }

        internal DataGridViewContentAlignment ToCellAlignment()
        {
            switch (_hAlignment)
            {
                case HorzAlignment.Center: return DataGridViewContentAlignment.MiddleCenter;
                case HorzAlignment.Far: return DataGridViewContentAlignment.MiddleRight;
                case HorzAlignment.Near: return DataGridViewContentAlignment.MiddleLeft;
                default: return DataGridViewContentAlignment.NotSet;
            }
        }
    }

    /// <summary>Colours and font of a visual element; Changed tells the owner to repaint.</summary>
    public class AppearanceObject
    {
        private Color _backColor = Color.Empty, _foreColor = Color.Empty;
        private Font _font;
        private int _fontSizeDelta;
        private FontStyle _fontStyleDelta;

        public AppearanceObject()
        {
            Options = new AppearanceOptions(this);
            TextOptions = new TextOptions(this);
        }

        internal AppearanceObject(Font font) : this() { _font = font; }

        internal event EventHandler Changed;

        internal void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Setting BackColor, ForeColor or Font leaves Options as it was, unlike DevExpress, where
        /// setting such a property turns on the matching Use option.
        /// </summary>
        public Color BackColor { get => _backColor; set { _backColor = value; OnChanged(); } }
        public Color ForeColor { get => _foreColor; set { _foreColor = value; OnChanged(); } }
        public Font Font { get => _font; set { _font = value; OnChanged(); } }
        /// <summary>
        /// These two are only stored and raise Changed; ApplyTo never reads them, so no cell font
        /// grows or changes style, unlike DevExpress, which applies them to the font.
        /// </summary>
        public int FontSizeDelta { get => _fontSizeDelta; set { _fontSizeDelta = value; OnChanged(); } }
        public FontStyle FontStyleDelta { get => _fontStyleDelta; set { _fontStyleDelta = value; OnChanged(); } }
        public AppearanceOptions Options { get; }
        public TextOptions TextOptions { get; }

        /// <summary>Copies what was set here onto a DataGridView cell style.</summary>
        internal void ApplyTo(DataGridViewCellStyle style, Font originalFont)
        {
            if (_backColor != Color.Empty) style.BackColor = _backColor;
            if (_foreColor != Color.Empty) style.ForeColor = _foreColor;
            if (_font != null && !ReferenceEquals(_font, originalFont)) style.Font = _font;
            var align = TextOptions.ToCellAlignment();
            if (align != DataGridViewContentAlignment.NotSet) style.Alignment = align;
        }
    }

    /// <summary>Display format of a grid column: an IFormatProvider (an ICustomFormatter is used to build the cell text).</summary>
    public class FormatInfo
    {
        internal event EventHandler Changed;
        private IFormatProvider _format;

        public IFormatProvider Format { get => _format; set { _format = value; Changed?.Invoke(this, EventArgs.Empty); } }

        internal bool TryFormat(object value, out string text)
        {
            text = null;
            if (_format == null || value == null || value is DBNull) return false;
            if (_format.GetFormat(typeof(ICustomFormatter)) is ICustomFormatter custom)
                text = custom.Format(null, value, _format);
            else if (value is IFormattable formattable)
                text = formattable.ToString(null, _format);
            else
                text = value.ToString();
            return true;
        }
    }

    /// <summary>A list of images a component can share (check marks, button glyphs).</summary>
    public class ImageCollection : Component, ISupportInitialize
    {
        public ImageCollection() { }

        public ImageCollection(IContainer container) : this() { container?.Add(this); }

        public List<Image> Images { get; } = new List<Image>();

        public void BeginInit() { }

        public void EndInit() { }
    }

    /// <summary>Tooltip settings of a control; the grid shows cell tooltips when one is set.</summary>
    public class ToolTipController : Component
    {
        private readonly ToolTip _toolTip = new ToolTip();
        private string _shownText;

        /// <summary>
        /// Both settings are stored but never read, so hints show as plain WinForms ToolTip text,
        /// unlike DevExpress, where AllowHtmlText enables HTML formatting and ShowBeak draws a
        /// callout beak.
        /// </summary>
        public bool AllowHtmlText { get; set; }
        public bool ShowBeak { get; set; }

        /// <summary>The control that uses this controller (set by the control).</summary>
        internal Control Owner { get; set; }

        /// <summary>Shows text beside the point (in screen coordinates) over the owner control.</summary>
        public void ShowHint(string text, Point screenLocation)
        {
            if (Owner == null || text == _shownText) return;
            _shownText = text;
            var point = Owner.PointToClient(screenLocation);
            _toolTip.Show(text, Owner, point.X + 12, point.Y + 16);
        }

        public void HideHint()
        {
            if (Owner != null && _shownText != null) _toolTip.Hide(Owner);
            _shownText = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _toolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}
