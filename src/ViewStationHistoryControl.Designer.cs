using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;

namespace BralaNex
{
    partial class ViewStationHistoryControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panelFilters;
        private LabelControl labelEditedBy;
        private LookUpEdit cbEditedBy;
        private LabelControl labelDateFrom;
        private DateEdit cuDateFrom;
        private LabelControl labelDateTo;
        private DateEdit cuDateTo;
        private SimpleButton btnSearch;
        private SimpleButton btnClear;
        private GridControl gridControlHistory;
        private GridView gridViewHistory;

        /// <summary>
        /// Lays out the filters above the station's history grid.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panelFilters = new System.Windows.Forms.Panel();
            this.labelEditedBy = new LabelControl();
            this.cbEditedBy = new LookUpEdit();
            this.labelDateFrom = new LabelControl();
            this.cuDateFrom = new DateEdit();
            this.labelDateTo = new LabelControl();
            this.cuDateTo = new DateEdit();
            this.btnSearch = new SimpleButton();
            this.btnClear = new SimpleButton();
            this.gridControlHistory = new GridControl();
            this.gridViewHistory = new GridView();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlHistory)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewHistory)).BeginInit();
            this.panelFilters.SuspendLayout();
            this.SuspendLayout();
            // 
            // filters
            // 
            this.labelEditedBy.Location = new System.Drawing.Point(8, 13);
            this.labelEditedBy.Text = "Recorded By";
            this.cbEditedBy.Location = new System.Drawing.Point(90, 10);
            this.cbEditedBy.Size = new System.Drawing.Size(150, 20);
            this.cbEditedBy.Name = "cbEditedBy";
            this.labelDateFrom.Location = new System.Drawing.Point(255, 13);
            this.labelDateFrom.Text = "From";
            this.cuDateFrom.Location = new System.Drawing.Point(295, 10);
            this.cuDateFrom.Size = new System.Drawing.Size(130, 20);
            this.cuDateFrom.Name = "cuDateFrom";
            this.labelDateTo.Location = new System.Drawing.Point(440, 13);
            this.labelDateTo.Text = "To";
            this.cuDateTo.Location = new System.Drawing.Point(465, 10);
            this.cuDateTo.Size = new System.Drawing.Size(130, 20);
            this.cuDateTo.Name = "cuDateTo";
            this.btnSearch.Location = new System.Drawing.Point(610, 8);
            this.btnSearch.Size = new System.Drawing.Size(90, 23);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Text = "Search";
            this.btnClear.Location = new System.Drawing.Point(706, 8);
            this.btnClear.Size = new System.Drawing.Size(90, 23);
            this.btnClear.Name = "btnClear";
            this.btnClear.Text = "Clear";
            this.panelFilters.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelFilters.Height = 40;
            this.panelFilters.Name = "panelFilters";
            this.panelFilters.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.labelEditedBy, this.cbEditedBy, this.labelDateFrom, this.cuDateFrom,
                this.labelDateTo, this.cuDateTo, this.btnSearch, this.btnClear });
            // 
            // gridControlHistory
            // 
            this.gridControlHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControlHistory.MainView = this.gridViewHistory;
            this.gridControlHistory.DataSource = this.BindingSource;
            this.gridControlHistory.Name = "gridControlHistory";
            this.gridViewHistory.Name = "gridViewHistory";
            this.gridViewHistory.OptionsView.ShowGroupPanel = false;
            // 
            // ViewStationHistoryControl
            // 
            this.Controls.Add(this.gridControlHistory);
            this.Controls.Add(this.panelFilters);
            this.Name = "ViewStationHistoryControl";
            this.Size = new System.Drawing.Size(900, 500);
            ((System.ComponentModel.ISupportInitialize)(this.gridControlHistory)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewHistory)).EndInit();
            this.panelFilters.ResumeLayout(false);
            this.panelFilters.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
