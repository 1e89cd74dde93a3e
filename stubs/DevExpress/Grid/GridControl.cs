// Stand-in for DevExpress built on WinForms: DevExpress.XtraGrid.GridControl, a control showing its MainView through a DataGridView.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    /// <summary>
    /// A data grid. DataSource (a list, BindingList, BindingSource or DataTable) is shown by MainView in a
    /// DataGridView docked inside; keyboard and mouse events of that DataGridView are raised by the grid too.
    /// The new-item row is a separate one-row strip under it (the DataGridView's own new row is not used: it
    /// misbehaves with bound lists under Mono).
    /// </summary>
    public class GridControl : Control, ISupportInitialize
    {
        /// <summary>Handle of the empty row at the bottom that adds a new item.</summary>
        public const int NewItemRowHandle = int.MinValue + 1;

        /// <summary>Handle meaning "no row".</summary>
        public const int InvalidRowHandle = int.MinValue;

        private object _dataSource;
        private BaseView _mainView;
        private BindingSource _binding;
        private bool _ownsBinding;
        private GridControl _detail;
        private bool _detailFocused;

        public GridControl()
        {
            Grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AutoGenerateColumns = false,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                BorderStyle = BorderStyle.None,
                BackgroundColor = SystemColors.Window,
                RowHeadersWidth = 24,
            };
            Grid.KeyDown += (s, e) => { (MainView as GridView)?.RaiseKeyDown(e); if (!e.Handled) OnKeyDown(e); };
            Grid.KeyUp += (s, e) => OnKeyUp(e);
            Grid.KeyPress += (s, e) => OnKeyPress(e);
            Grid.PreviewKeyDown += (s, e) => OnPreviewKeyDown(e);
            Grid.MouseDown += (s, e) => { (MainView as GridView)?.RaiseMouseDown(e); OnMouseDown(e); };
            Grid.MouseUp += (s, e) => OnMouseUp(e);
            Grid.MouseMove += (s, e) => OnMouseMove(e);
            Grid.MouseLeave += (s, e) => _toolTipController?.HideHint();
            Grid.MouseClick += (s, e) => OnMouseClick(e);
            Grid.MouseDoubleClick += (s, e) => OnMouseDoubleClick(e);
            Grid.Click += (s, e) => OnClick(e);
            Grid.DoubleClick += (s, e) => OnDoubleClick(e);
            Grid.Enter += (s, e) => _detailFocused = false;
            Grid.CurrentCellChanged += (s, e) => ShowDetail();
            NewRowGrid = new DataGridView
            {
                Dock = DockStyle.Bottom,
                AutoGenerateColumns = false,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                AllowUserToResizeColumns = false,
                ColumnHeadersVisible = false,
                ScrollBars = ScrollBars.None,
                SelectionMode = DataGridViewSelectionMode.CellSelect,
                MultiSelect = false,
                BorderStyle = BorderStyle.None,
                BackgroundColor = SystemColors.Window,
                RowHeadersWidth = 24,
                RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing,
                Visible = false,
            };
            NewRowGrid.DefaultCellStyle.SelectionBackColor = SystemColors.Window;
            NewRowGrid.DefaultCellStyle.SelectionForeColor = SystemColors.ControlText;
            NewRowGrid.KeyDown += (s, e) => { (MainView as GridView)?.RaiseKeyDown(e); if (!e.Handled) OnKeyDown(e); };
            NewRowGrid.Enter += (s, e) => _detailFocused = false;
            Controls.Add(Grid);
            Controls.Add(NewRowGrid);
        }

        /// <summary>The one-row strip under the grid that stands for the new-item row.</summary>
        internal DataGridView NewRowGrid { get; }

        /// <summary>The DataGridView that shows the main view.</summary>
        internal DataGridView Grid { get; }

        /// <summary>The BindingSource over DataSource that the view reads rows from.</summary>
        internal BindingSource Binding => _binding;

        protected override Size DefaultSize => new Size(400, 200);

        /// <summary>The shown data. Setting the same object again shows its current contents.</summary>
        public object DataSource
        {
            get => _dataSource;
            set
            {
                if (ReferenceEquals(_dataSource, value))
                {
                    RefreshDataSource();
                    return;
                }
                _dataSource = value;
                Rebind();
            }
        }

        /// <summary>The view shown by the grid (it is added to ViewCollection).</summary>
        public BaseView MainView
        {
            get => _mainView;
            set
            {
                if (ReferenceEquals(_mainView, value)) return;
                _mainView?.Detach();
                _mainView = value;
                if (value == null) return;
                if (!ViewCollection.Contains(value)) ViewCollection.Add(value);
                value.Attach(this);
            }
        }

        /// <summary>The view with the focus: the main view, or the detail view once its pane was entered.</summary>
        public BaseView FocusedView => _detailFocused && _detail != null ? _detail.MainView : _mainView;

        public ViewRepositoryCollection ViewCollection { get; } = new ViewRepositoryCollection();
        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
        public GridLevelTree LevelTree { get; } = new GridLevelTree();
        public GridControlNavigator EmbeddedNavigator { get; } = new GridControlNavigator();

        private ToolTipController _toolTipController;

        public ToolTipController ToolTipController
        {
            get => _toolTipController;
            set { _toolTipController = value; if (value != null) value.Owner = this; Grid.ShowCellToolTips = true; }
        }

        /// <summary>Binds the main view now, so its columns exist before the grid is shown.</summary>
        public void ForceInitialize()
        {
            if (_mainView is GridView view && view.Columns.Count == 0) view.OnDataSourceChanged();
        }

        /// <summary>Shows the data source's current contents.</summary>
        public void RefreshDataSource()
        {
            if (_binding == null) return;
            try { _binding.ResetBindings(false); }
            catch (InvalidOperationException) { }
            Grid.Invalidate();
        }

        public void BeginInit() { }

        public void EndInit() { }

        private void Rebind()
        {
            if (_binding != null)
            {
                _binding.ListChanged -= Binding_ListChanged;
                _binding.CurrencyManager.MetaDataChanged -= Binding_MetaDataChanged;
            }
            var old = _ownsBinding ? _binding : null;
            _binding = _dataSource as BindingSource;
            _ownsBinding = _binding == null && _dataSource != null;
            if (_ownsBinding) _binding = new BindingSource(_dataSource, "");
            if (_binding != null)
            {
                _binding.ListChanged += Binding_ListChanged;
                _binding.CurrencyManager.MetaDataChanged += Binding_MetaDataChanged;
            }
            if (_mainView != null) _mainView.OnDataSourceChanged();
            else Grid.DataSource = _binding;
            old?.Dispose();
            ShowDetail();
        }

        /// <summary>
        /// Master-detail: the first level's view shows, in a pane under the grid, the list that the focused master row
        /// holds in the relation's property (an empty list of its item type when the row has none).
        /// </summary>
        internal void ShowDetail()
        {
            var node = LevelTree.Nodes.Count > 0 ? LevelTree.Nodes[0] : null;
            if (!(_mainView is GridView master) || !(node?.LevelTemplate is GridView view) || !master.OptionsDetail.EnableMasterViewMode) return;
            if (_detail == null)
            {
                _detail = new GridControl { Dock = DockStyle.Bottom, Height = Math.Max(100, Height / 3) };
                _detail.Enter += (s, e) => _detailFocused = true;
                Controls.Add(_detail);
                _detail.MainView = view;
            }
            int handle = _binding?.Position ?? -1; // the current row, also while the new-item row has the focus
            var property = _binding?.GetItemProperties(null).Find(master.GetRelationName(handle, node.RelationName), false);
            var row = master.GetRow(handle);
            _detail.DataSource = (row == null ? null : property?.GetValue(row))
                                 ?? (property == null ? null : Array.CreateInstance(property.PropertyType.GetProperty("Item", new[] { typeof(int) })?.PropertyType ?? typeof(object), 0));
        }

        private void Binding_ListChanged(object sender, ListChangedEventArgs e) => _mainView?.OnListChanged(e);

        /// <summary>
        /// The BindingSource was given another list: Mono's CurrencyManager keeps its old position while the
        /// DataGridView remakes its rows, which fails when the new list is shorter; bring the position into the new list first.
        /// </summary>
        private void Binding_MetaDataChanged(object sender, EventArgs e)
        {
            var manager = _binding?.CurrencyManager;
            if (manager != null && manager.Position >= manager.Count) manager.Refresh();
        }

        protected override void OnContextMenuStripChanged(EventArgs e)
        {
            base.OnContextMenuStripChanged(e);
            Grid.ContextMenuStrip = ContextMenuStrip;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Grid.Focus();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_binding != null)
                {
                    _binding.ListChanged -= Binding_ListChanged;
                    _binding.CurrencyManager.MetaDataChanged -= Binding_MetaDataChanged;
                }
                if (_ownsBinding) _binding?.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>The views of a grid; a view is held once.</summary>
    public class ViewRepositoryCollection : Collection<BaseView>
    {
        public void AddRange(BaseView[] views)
        {
            foreach (var view in views) Add(view);
        }

        protected override void InsertItem(int index, BaseView item)
        {
            if (item == null || Contains(item)) return;
            base.InsertItem(index, item);
        }
    }

    /// <summary>A detail level: which view shows the rows of a relation (the stand-in shows the first level).</summary>
    public class GridLevelNode
    {
        public BaseView LevelTemplate { get; set; }
        public string RelationName { get; set; }
        public GridLevelNodeCollection Nodes { get; } = new GridLevelNodeCollection();
    }

    public class GridLevelNodeCollection : Collection<GridLevelNode>
    {
        public void AddRange(GridLevelNode[] nodes)
        {
            foreach (var node in nodes) Add(node);
        }
    }

    public class GridLevelTree
    {
        public GridLevelNodeCollection Nodes { get; } = new GridLevelNodeCollection();
    }

    /// <summary>Settings of the grid's record navigator (the stand-in draws no navigator).</summary>
    public class GridControlNavigator
    {
        public string AccessibleDescription { get; set; }
        public string TextStringFormat { get; set; }
        public NavigatorButtons Buttons { get; } = new NavigatorButtons();
    }
}
