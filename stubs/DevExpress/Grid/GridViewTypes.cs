// Stand-in for DevExpress built on WinForms: DevExpress.XtraGrid.Views.Grid option, appearance and event types.
using System;
using System.Drawing;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum NewItemRowPosition { None, Top, Bottom }

    public enum GridEditingMode { Default, Inplace, EditForm }

    public enum DrawFocusRectStyle { None, CellFocus, RowFocus }

    public enum GridBestFitMode { Default, Fast, Full }

    /// <summary>Base of the option groups: a change re-applies the options to the grid.</summary>
    public abstract class GridOptionsBase
    {
        private readonly GridView _view;

        internal GridOptionsBase(GridView view) { _view = view; }

        protected void Changed() => _view.ApplyOptions();
    }

    public class GridOptionsBehavior : GridOptionsBase
    {
        private bool _editable = true, _readOnly;

        internal GridOptionsBehavior(GridView view) : base(view) { }

        /// <summary>False: cells cannot be edited (the grid is read-only).</summary>
        public bool Editable { get => _editable; set { _editable = value; Changed(); } }
        public bool ReadOnly { get => _readOnly; set { _readOnly = value; Changed(); } }
        /// <summary>
        /// Setting EditingMode only stores it in this stub and calls no Changed, so the grid is not
        /// re-applied, while DevExpress updates the view when a behavior option changes.
        /// </summary>
        public GridEditingMode EditingMode { get; set; }
    }

    public class GridOptionsView : GridOptionsBase
    {
        private bool _columnAutoWidth = true, _showIndicator = true;
        private NewItemRowPosition _newItemRowPosition;
        private DefaultBoolean _columnHeaderAutoHeight;

        internal GridOptionsView(GridView view) : base(view) { }

        /// <summary>True: the columns share the grid's width.</summary>
        public bool ColumnAutoWidth { get => _columnAutoWidth; set { _columnAutoWidth = value; Changed(); } }

        /// <summary>Bottom or Top: an empty row at the bottom adds a new item when typed into.</summary>
        public NewItemRowPosition NewItemRowPosition { get => _newItemRowPosition; set { _newItemRowPosition = value; Changed(); } }

        /// <summary>The row header column on the left.</summary>
        public bool ShowIndicator { get => _showIndicator; set { _showIndicator = value; Changed(); } }

        public DefaultBoolean ColumnHeaderAutoHeight { get => _columnHeaderAutoHeight; set { _columnHeaderAutoHeight = value; Changed(); } }
        /// <summary>
        /// ShowGroupPanel through BestFitMode are plain stored values in this stub: setting them
        /// calls no Changed and the grid is not re-applied, unlike DevExpress, where such view
        /// option changes update the view.
        /// </summary>
        public bool ShowGroupPanel { get; set; } = true;
        public bool ShowAutoFilterRow { get; set; }
        public bool ShowFooter { get; set; }
        public ShowButtonModeEnum ShowButtonMode { get; set; }
        public GridBestFitMode BestFitMode { get; set; }
    }

    public class GridOptionsSelection : GridOptionsBase
    {
        private bool _multiSelect;

        internal GridOptionsSelection(GridView view) : base(view) { }

        public bool MultiSelect { get => _multiSelect; set { _multiSelect = value; Changed(); } }
        /// <summary>
        /// Of the selection options, only MultiSelect re-applies the grid in this stub; these three
        /// are only stored, whereas DevExpress updates the view when they change.
        /// </summary>
        public bool UseIndicatorForSelection { get; set; } = true;
        public bool EnableAppearanceFocusedRow { get; set; } = true;
        public bool EnableAppearanceFocusedCell { get; set; } = true;
    }

    public class GridOptionsNavigation : GridOptionsBase
    {
        internal GridOptionsNavigation(GridView view) : base(view) { }

        /// <summary>
        /// Both navigation options are only stored in this stub and never call Changed, unlike
        /// DevExpress, where changing them notifies the view.
        /// </summary>
        public bool AutoFocusNewRow { get; set; }
        public bool EnterMoveNextColumn { get; set; }
    }

    /// <summary>Master-detail settings (the stand-in shows the focused master row's details in a pane under the grid).</summary>
    public class GridOptionsDetail : GridOptionsBase
    {
        internal GridOptionsDetail(GridView view) : base(view) { }

        /// <summary>
        /// These detail options are only stored and call no Changed in this stub, whereas
        /// DevExpress updates the view on each change.
        /// </summary>
        public bool EnableMasterViewMode { get; set; } = true;
        public bool ShowDetailTabs { get; set; } = true;
        public bool EnableDetailToolTip { get; set; }
    }

    /// <summary>Appearances of the rows and the column headers.</summary>
    public class GridViewAppearances
    {
        internal GridViewAppearances(Action changed)
        {
            Row.Changed += (s, e) => changed?.Invoke();
            HeaderPanel.Changed += (s, e) => changed?.Invoke();
        }

        public AppearanceObject Row { get; } = new AppearanceObject();
        public AppearanceObject HeaderPanel { get; } = new AppearanceObject();
    }

    public class InitNewRowEventArgs : EventArgs
    {
        public InitNewRowEventArgs(int rowHandle) { RowHandle = rowHandle; }

        public int RowHandle { get; }
    }

    public delegate void InitNewRowEventHandler(object sender, InitNewRowEventArgs e);

    /// <summary>Raised for each cell as it is painted; Appearance colours the cell.</summary>
    public class RowCellStyleEventArgs : DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs
    {
        public RowCellStyleEventArgs(int rowHandle, GridColumn column, object cellValue, AppearanceObject appearance)
            : base(rowHandle, column, cellValue, appearance) { }
    }

    public delegate void RowCellStyleEventHandler(object sender, RowCellStyleEventArgs e);

    public class MasterRowEmptyEventArgs : EventArgs
    {
        public MasterRowEmptyEventArgs(int rowHandle, int relationIndex)
        {
            RowHandle = rowHandle;
            RelationIndex = relationIndex;
        }

        public int RowHandle { get; }
        public int RelationIndex { get; }
        public bool IsEmpty { get; set; }
    }

    public delegate void MasterRowEmptyEventHandler(object sender, MasterRowEmptyEventArgs e);

    public class MasterRowGetRelationNameEventArgs : EventArgs
    {
        public MasterRowGetRelationNameEventArgs(int rowHandle, int relationIndex)
        {
            RowHandle = rowHandle;
            RelationIndex = relationIndex;
        }

        public int RowHandle { get; }
        public int RelationIndex { get; }
        public string RelationName { get; set; }
    }

    public delegate void MasterRowGetRelationNameEventHandler(object sender, MasterRowGetRelationNameEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    /// <summary>What lies under a point of the grid.</summary>
    public class GridHitInfo
    {
        internal GridHitInfo(int rowHandle, GridColumn column, Point hitPoint)
        {
            RowHandle = rowHandle;
            Column = column;
            HitPoint = hitPoint;
        }

        public int RowHandle { get; }
        public GridColumn Column { get; }
        public Point HitPoint { get; }
        public bool InRow => RowHandle != GridControl.InvalidRowHandle;
    }
}
