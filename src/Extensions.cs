using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Layout.ViewInfo;
using BralaNex.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;
using BralaNex.Controls;
using DevExpress.XtraLayout;

namespace BralaNex;

/// <summary>
/// Extension helpers that set up grid views, bind editors to a binding source and set lookup
/// values.
/// </summary>
public static class Extensions
{
    /// <summary>
    /// Sets the view's columns from the GridHidden, GridColumnWidth and GridCentre attributes of the
    /// bound model's properties.
    /// </summary>
    public static void ApplyCustomGridAttributes(this GridView gridView)
    {
        gridView.ApplyHiddenColumns();
        gridView.ApplyColumnWidths();
        gridView.ApplyCentredColumns();
    }

    private static void ApplyHiddenColumns(this GridView gridView)
    {
        foreach (var (column, _) in GetAttributedColumns<GridHiddenAttribute>(gridView))
        {
            column.Visible = false;
        }
    }

    private static void ApplyColumnWidths(this GridView gridView)
    {
        foreach (var (column, property) in GetAttributedColumns<GridColumnWidthAttribute>(gridView))
        {
            column.Width = property.GetCustomAttribute<GridColumnWidthAttribute>().Width;
        }
    }

    private static void ApplyCentredColumns(this GridView gridView)
    {
        foreach (var (column, _) in GetAttributedColumns<GridCentreAttribute>(gridView))
        {
            column.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;
        }
    }

    /// <summary>
    /// The view's columns whose model property carries the attribute.
    /// </summary>
    private static IEnumerable<(GridColumn column, PropertyInfo property)> GetAttributedColumns<TAttribute>(GridView gridView)
        where TAttribute : Attribute
    {
        var itemType = GetListItemType(gridView.GridControl?.DataSource);
        if (itemType == null) yield break;
        foreach (var property in itemType.GetProperties())
        {
            var column = gridView.Columns.ColumnByFieldName(property.Name);
            if (column != null && property.GetCustomAttribute<TAttribute>() != null)
                yield return (column, property);
        }
    }

    /// <summary>
    /// The type of the items of a list or binding source (read from the list it wraps); null for
    /// no data source.
    /// </summary>
    private static Type GetListItemType(object dataSource)
    {
        return dataSource == null ? null : ListBindingHelper.GetListItemType(dataSource is BindingSource source ? source.List : dataSource);
    }

    public static void AddBinding(
        this BaseEdit baseEdit,
        BindingSource source,
        string propertyName)
    {
        baseEdit.DataBindings.Add(nameof(BaseEdit.EditValue), source, propertyName, true, DataSourceUpdateMode.OnPropertyChanged);
    }

    public static void AddBinding(
        this BearingControl bearingControl,
        BindingSource source,
        string propertyName)
    {
        // No bearing is -1 on the compass and null in the field.
        var binding = bearingControl.DataBindings.Add(nameof(BearingControl.Bearing), source, propertyName, true, DataSourceUpdateMode.OnPropertyChanged, -1);
        binding.Parse += (s, e) => e.Value = (int)e.Value < 0 ? null : e.Value;
        // The compass tells its changes through PropertyChanged, which Mono's binding does not hear.
        bearingControl.PropertyChanged += (s, e) => binding.WriteValue();
    }

    /// <summary>
    /// Null, DBNull and empty text all become null; any other value is kept.
    /// </summary>
    private static object ConvertValue(object value)
    {
        return value == null || value is DBNull || (value is string text && text.Length == 0) ? null : value;
    }

    public static void SetValueOrNull(this LookUpEdit lookup, object value)
    {
        lookup.EditValue = ConvertValue(value);
    }
}
