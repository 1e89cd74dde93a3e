// Stand-in for DevExpress built on WinForms: DevExpress.XtraGrid.Views.Base (view base classes and the row/cell event arguments).
using System;
using System.ComponentModel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Base
{
    public enum ShowButtonModeEnum { Default, ShowAlways, ShowForFocusedCell, ShowForFocusedRow, ShowOnlyInEditor }

    /// <summary>A way of showing a GridControl's data. Only the GridControl's MainView is shown.</summary>
    public abstract class BaseView : Component, ISupportInitialize
    {
        private GridControl _gridControl;

        public string Name { get; set; }

        /// <summary>The grid showing the view (its MainView or detail pane), else the one set by the designer.</summary>
        public GridControl GridControl { get => Host ?? _gridControl; set => _gridControl = value; }

        /// <summary>The grid showing this view as its MainView.</summary>
        internal GridControl Host { get; private set; }

        internal virtual void Attach(GridControl host) { Host = host; }

        internal virtual void Detach() { Host = null; }

        internal virtual void OnDataSourceChanged() { }

        internal virtual void OnListChanged(ListChangedEventArgs e) { }

        public virtual void BeginInit() { }

        public virtual void EndInit() { }
    }

    /// <summary>A view made of columns and rows.</summary>
    public abstract class ColumnView : BaseView
    {
        public abstract GridColumnCollection Columns { get; }
        public abstract int FocusedRowHandle { get; set; }
        public abstract object GetRow(int rowHandle);
        public abstract object GetRowCellValue(int rowHandle, GridColumn column);
        public abstract object GetRowCellValue(int rowHandle, string fieldName);
    }

    public class ValidateRowEventArgs : EventArgs
    {
        public ValidateRowEventArgs(int rowHandle, object row)
        {
            RowHandle = rowHandle;
            Row = row;
        }

        public int RowHandle { get; }
        public object Row { get; }
        public bool Valid { get; set; } = true;
        public string ErrorText { get; set; } = "The row has invalid values.";
    }

    public delegate void ValidateRowEventHandler(object sender, ValidateRowEventArgs e);

    /// <summary>Raised when ValidateRow failed; ExceptionMode says what the grid does next.</summary>
    public class InvalidRowExceptionEventArgs : EventArgs
    {
        public InvalidRowExceptionEventArgs(int rowHandle, object row, string errorText)
        {
            RowHandle = rowHandle;
            Row = row;
            ErrorText = errorText;
        }

        public int RowHandle { get; }
        public object Row { get; }
        public string ErrorText { get; set; }
        public string WindowCaption { get; set; } = "Error";
        public ExceptionMode ExceptionMode { get; set; } = ExceptionMode.DisplayError;
    }

    public delegate void InvalidRowExceptionEventHandler(object sender, InvalidRowExceptionEventArgs e);

    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(int rowHandle, GridColumn column, object value)
        {
            RowHandle = rowHandle;
            Column = column;
            Value = value;
        }

        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object Value { get; }
    }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    /// <summary>Raised for each cell as it is painted; Appearance colours the cell.</summary>
    public class RowCellCustomDrawEventArgs : EventArgs
    {
        public RowCellCustomDrawEventArgs(int rowHandle, GridColumn column, object cellValue, AppearanceObject appearance)
        {
            RowHandle = rowHandle;
            Column = column;
            CellValue = cellValue;
            Appearance = appearance;
        }

        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object CellValue { get; }
        public AppearanceObject Appearance { get; }
    }

    public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);

    /// <summary>Raised for each text cell as it is painted; DisplayText replaces the shown text.</summary>
    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        public CustomColumnDisplayTextEventArgs(int rowHandle, GridColumn column, object value, string displayText)
        {
            RowHandle = rowHandle;
            Column = column;
            Value = value;
            DisplayText = displayText;
        }

        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object Value { get; }
        public string DisplayText { get; set; }
    }

    public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);
}
