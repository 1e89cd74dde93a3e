// Stand-in for DevExpress built on WinForms: DevExpress.XtraWaitForm progress indicator (a panel with a caption and a marquee bar).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraWaitForm
{
    public enum ProgressColorState { Default }

    /// <summary>A title bar strip; only its height is read by callers.</summary>
    public class AppTitleBar : Control
    {
        protected override Size DefaultSize => new Size(200, 32);
    }

    /// <summary>
    /// A small centred box with a caption, a text and a marquee progress bar, shown over its owner.
    /// With blockUI the indicator covers its whole area (so the owner cannot be clicked); without, only the box.
    /// </summary>
    public class ProgressIndicator : Control
    {
        private readonly Panel _box;
        private readonly Label _caption;
        private readonly Label _text;
        private readonly ProgressBar _bar;
        private Rectangle _area;
        private bool _blockUI;

        public ProgressIndicator()
        {
            _caption = new Label { Dock = DockStyle.Top, Height = 22, Font = new Font(Control.DefaultFont, FontStyle.Bold), TextAlign = ContentAlignment.MiddleCenter };
            _text = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
            _bar = new ProgressBar { Dock = DockStyle.Bottom, Height = 14, Style = ProgressBarStyle.Marquee, MarqueeAnimationSpeed = 30 };
            _box = new Panel { Size = new Size(260, 96), BorderStyle = BorderStyle.FixedSingle, BackColor = SystemColors.Window, Padding = new Padding(8) };
            _box.Controls.Add(_text);
            _box.Controls.Add(_bar);
            _box.Controls.Add(_caption);
            Controls.Add(_box);
            Visible = false;
        }

        public string Caption { get => _caption.Text; set => _caption.Text = value; }
        public string ProgressText { get => _text.Text; set => _text.Text = value; }
        public ProgressColorState ProgressState { get; set; }
        public bool BarreAnimation { get; set; }

        /// <summary>
        /// Shows the indicator inside owner. Bounds set before the call are read as lying in the owner's parent
        /// (the owner's Left/Top plus an offset), as ProgressController computes them; without them it covers the owner.
        /// </summary>
        public void Show(Control owner, bool shadowEnabled, bool blockUI)
        {
            if (owner == null) throw new ArgumentNullException(nameof(owner));
            _blockUI = blockUI;
            var client = owner.ClientRectangle;
            var area = Bounds.Width > 0 && Bounds.Height > 0
                ? new Rectangle(Bounds.X - owner.Left, Bounds.Y - owner.Top, Bounds.Width, Bounds.Height)
                : client;
            area.Intersect(client);
            if (area.Width <= 0 || area.Height <= 0) area = client;
            _area = area;
            Anchor = AnchorStyles.Top | AnchorStyles.Left; // placement follows the owner's size in Owner_Resize
            if (Parent != owner) owner.Controls.Add(this);
            Place();
            Visible = true;
            BringToFront();
            owner.Resize -= Owner_Resize;
            owner.Resize += Owner_Resize;
        }

        public void CloseProgress()
        {
            Visible = false;
            if (Parent != null)
            {
                Parent.Resize -= Owner_Resize;
                Parent.Controls.Remove(this);
            }
        }

        private void Owner_Resize(object sender, EventArgs e)
        {
            if (sender is Control owner)
            {
                _area = new Rectangle(_area.X, _area.Y, Math.Max(1, owner.ClientSize.Width - _area.X), Math.Max(1, owner.ClientSize.Height - _area.Y));
                Place();
            }
        }

        private void Place()
        {
            var boxSize = _box.Size;
            if (_blockUI)
            {
                Bounds = _area;
                _box.Location = new Point(Math.Max(0, (_area.Width - boxSize.Width) / 2), Math.Max(0, (_area.Height - boxSize.Height) / 2));
            }
            else
            {
                Bounds = new Rectangle(_area.X + Math.Max(0, (_area.Width - boxSize.Width) / 2), _area.Y + Math.Max(0, (_area.Height - boxSize.Height) / 2), boxSize.Width, boxSize.Height);
                _box.Location = Point.Empty;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Parent != null) Parent.Resize -= Owner_Resize;
            base.Dispose(disposing);
        }
    }
}
