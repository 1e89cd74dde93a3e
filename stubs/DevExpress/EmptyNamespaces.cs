// Stand-in for DevExpress built on WinForms: namespaces the module imports but takes no type from.
// A namespace exists in an assembly only through a type, so each holds one internal placeholder.
namespace DevExpress.XtraEditors.Filtering { internal static class NamespacePlaceholder { } }
namespace DevExpress.XtraEditors.ViewInfo { internal static class NamespacePlaceholder { } }
namespace DevExpress.XtraGrid.Views.BandedGrid { internal static class NamespacePlaceholder { } }
namespace DevExpress.XtraGrid.Views.Layout { internal static class NamespacePlaceholder { } }
namespace DevExpress.XtraGrid.Views.Layout.ViewInfo { internal static class NamespacePlaceholder { } }
namespace DevExpress.XtraLayout.Utils { internal static class NamespacePlaceholder { } }
namespace DevExpress.XtraPrintingLinks { internal static class NamespacePlaceholder { } }
namespace DevExpress.XtraRichEdit.Layout { internal static class NamespacePlaceholder { } }
namespace DevExpress.XtraRichEdit.Layout.Engine { internal static class NamespacePlaceholder { } }
namespace DevExpress.XtraRichEdit.Utils { internal static class NamespacePlaceholder { } }
