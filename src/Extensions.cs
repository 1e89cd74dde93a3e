using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Layout.ViewInfo;
using BralaNex.Model;
using System;
using System.Windows.Forms;
using BralaNex.Controls;
using DevExpress.XtraLayout;

namespace BralaNex;

/// <summary>
/// Extension helpers that set up grid views, bind editors to a binding source and set lookup
/// values; the shown bodies are empty, so calling them changes nothing.
/// </summary>
public static class Extensions
{
    public static void ApplyCustomGridAttributes(this GridView gridView)
    {
    }

    private static void ApplyHiddenColumns(this GridView gridView)
    {
    }

    private static void ApplyColumnWidths(this GridView gridView)
    {
    }

    private static void ApplyCentredColumns(this GridView gridView)
    {
    }

    /// <summary>
    /// Returns null for any data source, including null.
    /// </summary>
    private static Type GetListItemType(object dataSource)
    {
        return null;
    }

    public static void AddBinding(
        this BaseEdit baseEdit,
        BindingSource source,
        string propertyName)
    {
    }

    public static void AddBinding(
        this BearingControl bearingControl,
        BindingSource source,
        string propertyName)
    {
    }

    /// <summary>
    /// Returns null for any input value.
    /// </summary>
    private static object ConvertValue(object value)
    {
        return null;
    }

    public static void SetValueOrNull(this LookUpEdit lookup, object value)
    {
    }
}
