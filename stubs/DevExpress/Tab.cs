// Stand-in for DevExpress built on WinForms: DevExpress.XtraTab as a TabControl and TabPages.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraTab
{
    public class TabPageChangedEventArgs : EventArgs
    {
        public TabPageChangedEventArgs(XtraTabPage prevPage, XtraTabPage page)
        {
            PrevPage = prevPage;
            Page = page;
        }

        public XtraTabPage PrevPage { get; }
        public XtraTabPage Page { get; }
    }

    public delegate void TabPageChangedEventHandler(object sender, TabPageChangedEventArgs e);

    /// <summary>A tab control raising SelectedPageChanged; pages with AppearanceHeader.BackColor get coloured headers.</summary>
    public class XtraTabControl : TabControl
    {
        private XtraTabPage _previous;

        public XtraTabPage SelectedTabPage { get => SelectedTab as XtraTabPage; set => SelectedTab = value; }

        public int SelectedTabPageIndex { get => SelectedIndex; set => SelectedIndex = value; }

        public event TabPageChangedEventHandler SelectedPageChanged;

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            var page = SelectedTabPage;
            var previous = _previous;
            _previous = page;
            SelectedPageChanged?.Invoke(this, new TabPageChangedEventArgs(previous, page));
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (_previous == null) _previous = SelectedTabPage;
            UpdateDrawMode();
        }

        internal void UpdateDrawMode()
        {
            bool coloured = false;
            foreach (TabPage page in TabPages)
                if (page is XtraTabPage xtraPage && xtraPage.AppearanceHeader.BackColor != Color.Empty) coloured = true;
            var mode = coloured ? TabDrawMode.OwnerDrawFixed : TabDrawMode.Normal;
            if (DrawMode != mode) DrawMode = mode;
            Invalidate();
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            if (e.Index < 0 || e.Index >= TabPages.Count) return;
            var page = TabPages[e.Index];
            var back = (page as XtraTabPage)?.AppearanceHeader.BackColor ?? Color.Empty;
            using (var brush = new SolidBrush(back == Color.Empty ? SystemColors.Control : back))
                e.Graphics.FillRectangle(brush, e.Bounds);
            var fore = (page as XtraTabPage)?.AppearanceHeader.ForeColor ?? Color.Empty;
            TextRenderer.DrawText(e.Graphics, page.Text, Font, e.Bounds, fore == Color.Empty ? SystemColors.ControlText : fore,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
        }
    }

    public class XtraTabPage : TabPage
    {
        public XtraTabPage()
        {
            AppearanceHeader.Changed += (s, e) => (Parent as XtraTabControl)?.UpdateDrawMode();
        }

        public AppearanceObject AppearanceHeader { get; } = new AppearanceObject();
    }
}
