// Stand-in for DevExpress built on WinForms: DevExpress.XtraLayout; the layout control is a Panel and its items only name what they hold.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraLayout
{
    /// <summary>A container; its child controls keep their own positions.</summary>
    public class LayoutControl : Panel { }

    public class BaseLayoutItem : Component
    {
        public string Name { get; set; }
        public string Text { get; set; }
    }

    /// <summary>Names the control a layout cell holds.</summary>
    public class LayoutControlItem : BaseLayoutItem
    {
        public Control Control { get; set; }
    }

    public class LayoutControlGroup : BaseLayoutItem
    {
        public List<BaseLayoutItem> Items { get; } = new List<BaseLayoutItem>();
    }

    public class EmptySpaceItem : BaseLayoutItem { }

    public class SimpleLabelItem : BaseLayoutItem { }
}
