using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;

namespace BralaNex
{
    partial class ViewHistoryControl
    {
        /// <summary>
        /// Lays out the filters above the history grid and the page buttons below it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panelFilters = new System.Windows.Forms.Panel();
            this.panelPages = new System.Windows.Forms.Panel();
            this.btnSearch = new SimpleButton();
            this.labelControl1 = new LabelControl();
            this.lookUpEdit1 = new LookUpEdit();
            this.checkEdit1 = new CheckEdit();
            this.checkEdit2 = new CheckEdit();
            this.checkEdit3 = new CheckEdit();
            this.checkEdit4 = new CheckEdit();
            this.checkEdit5 = new CheckEdit();
            this.labelControl2 = new LabelControl();
            this.btnPreviousPage = new SimpleButton();
            this.btnNextPage = new SimpleButton();
            this.simpleButton1 = new SimpleButton();
            this.simpleButton2 = new SimpleButton();
            this.simpleButton3 = new SimpleButton();
            this.simpleButton4 = new SimpleButton();
            this.simpleButton5 = new SimpleButton();
            this.simpleButton6 = new SimpleButton();
            this.labelControl3 = new LabelControl();
            this.labelControl4 = new LabelControl();
            this.labelControl5 = new LabelControl();
            this.labelControl6 = new LabelControl();
            this.labelControl7 = new LabelControl();
            this.labelControl8 = new LabelControl();
            this.labelControl9 = new LabelControl();
            this.lblStatus = new LabelControl();
            this.lookUpEdit2 = new LookUpEdit();
            this.lookUpEdit3 = new LookUpEdit();
            this.lookUpEdit4 = new LookUpEdit();
            this.lookUpEdit5 = new LookUpEdit();
            this.lookUpEdit6 = new LookUpEdit();
            this.dateEditFromDate = new DateEdit();
            this.dateEditToDate = new DateEdit();
            this.lookUpEdit7 = new LookUpEdit();
            this.simpleButton7 = new SimpleButton();
            this.btnNew = new SimpleButton();
            this.gridControlHistory = new GridControl();
            this.gridViewHistory = new GridView();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlHistory)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewHistory)).BeginInit();
            this.panelFilters.SuspendLayout();
            this.panelPages.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(8, 13);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Text = "Station";
            // 
            // lookUpEdit1
            // 
            this.lookUpEdit1.Location = new System.Drawing.Point(83, 10);
            this.lookUpEdit1.Size = new System.Drawing.Size(130, 20);
            this.lookUpEdit1.Name = "lookUpEdit1";
            // 
            // labelControl2
            // 
            this.labelControl2.Location = new System.Drawing.Point(223, 13);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Text = "Mine";
            // 
            // lookUpEdit2
            // 
            this.lookUpEdit2.Location = new System.Drawing.Point(298, 10);
            this.lookUpEdit2.Size = new System.Drawing.Size(130, 20);
            this.lookUpEdit2.Name = "lookUpEdit2";
            // 
            // labelControl3
            // 
            this.labelControl3.Location = new System.Drawing.Point(438, 13);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Text = "Group";
            // 
            // lookUpEdit3
            // 
            this.lookUpEdit3.Location = new System.Drawing.Point(513, 10);
            this.lookUpEdit3.Size = new System.Drawing.Size(130, 20);
            this.lookUpEdit3.Name = "lookUpEdit3";
            // 
            // labelControl4
            // 
            this.labelControl4.Location = new System.Drawing.Point(653, 13);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Text = "Level";
            // 
            // lookUpEdit4
            // 
            this.lookUpEdit4.Location = new System.Drawing.Point(728, 10);
            this.lookUpEdit4.Size = new System.Drawing.Size(130, 20);
            this.lookUpEdit4.Name = "lookUpEdit4";
            // 
            // labelControl5
            // 
            this.labelControl5.Location = new System.Drawing.Point(8, 43);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Text = "Reason";
            // 
            // lookUpEdit5
            // 
            this.lookUpEdit5.Location = new System.Drawing.Point(83, 40);
            this.lookUpEdit5.Size = new System.Drawing.Size(130, 20);
            this.lookUpEdit5.Name = "lookUpEdit5";
            // 
            // labelControl6
            // 
            this.labelControl6.Location = new System.Drawing.Point(223, 43);
            this.labelControl6.Name = "labelControl6";
            this.labelControl6.Text = "Site Status";
            // 
            // lookUpEdit6
            // 
            this.lookUpEdit6.Location = new System.Drawing.Point(298, 40);
            this.lookUpEdit6.Size = new System.Drawing.Size(130, 20);
            this.lookUpEdit6.Name = "lookUpEdit6";
            // 
            // labelControl7
            // 
            this.labelControl7.Location = new System.Drawing.Point(438, 43);
            this.labelControl7.Name = "labelControl7";
            this.labelControl7.Text = "Recorded By";
            // 
            // lookUpEdit7
            // 
            this.lookUpEdit7.Location = new System.Drawing.Point(513, 40);
            this.lookUpEdit7.Size = new System.Drawing.Size(130, 20);
            this.lookUpEdit7.Name = "lookUpEdit7";
            // 
            // labelControl8
            // 
            this.labelControl8.Location = new System.Drawing.Point(653, 43);
            this.labelControl8.Name = "labelControl8";
            this.labelControl8.Text = "From";
            // 
            // dateEditFromDate
            // 
            this.dateEditFromDate.Location = new System.Drawing.Point(728, 40);
            this.dateEditFromDate.Size = new System.Drawing.Size(130, 20);
            this.dateEditFromDate.Name = "dateEditFromDate";
            // 
            // labelControl9
            // 
            this.labelControl9.Location = new System.Drawing.Point(8, 73);
            this.labelControl9.Name = "labelControl9";
            this.labelControl9.Text = "To";
            // 
            // dateEditToDate
            // 
            this.dateEditToDate.Location = new System.Drawing.Point(83, 70);
            this.dateEditToDate.Size = new System.Drawing.Size(130, 20);
            this.dateEditToDate.Name = "dateEditToDate";
            // 
            // btnSearch
            // 
            this.btnSearch.Location = new System.Drawing.Point(653, 68);
            this.btnSearch.Size = new System.Drawing.Size(100, 23);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Text = "Search";
            // 
            // simpleButton7
            // 
            this.simpleButton7.Location = new System.Drawing.Point(758, 68);
            this.simpleButton7.Size = new System.Drawing.Size(100, 23);
            this.simpleButton7.Name = "simpleButton7";
            this.simpleButton7.Text = "Clear";
            // 
            // btnNew
            // 
            this.btnNew.Location = new System.Drawing.Point(548, 68);
            this.btnNew.Size = new System.Drawing.Size(100, 23);
            this.btnNew.Name = "btnNew";
            this.btnNew.Text = "New";
            // 
            // checkEdit1
            // 
            this.checkEdit1.Location = new System.Drawing.Point(8, 100);
            this.checkEdit1.Size = new System.Drawing.Size(125, 20);
            this.checkEdit1.Name = "checkEdit1";
            this.checkEdit1.Properties.Caption = "Site Status";
            this.checkEdit1.Checked = true;
            // 
            // checkEdit2
            // 
            this.checkEdit2.Location = new System.Drawing.Point(138, 100);
            this.checkEdit2.Size = new System.Drawing.Size(125, 20);
            this.checkEdit2.Name = "checkEdit2";
            this.checkEdit2.Properties.Caption = "Reason";
            this.checkEdit2.Checked = true;
            // 
            // checkEdit3
            // 
            this.checkEdit3.Location = new System.Drawing.Point(268, 100);
            this.checkEdit3.Size = new System.Drawing.Size(125, 20);
            this.checkEdit3.Name = "checkEdit3";
            this.checkEdit3.Properties.Caption = "Mine";
            this.checkEdit3.Checked = true;
            // 
            // checkEdit4
            // 
            this.checkEdit4.Location = new System.Drawing.Point(398, 100);
            this.checkEdit4.Size = new System.Drawing.Size(125, 20);
            this.checkEdit4.Name = "checkEdit4";
            this.checkEdit4.Properties.Caption = "Level";
            this.checkEdit4.Checked = true;
            // 
            // checkEdit5
            // 
            this.checkEdit5.Location = new System.Drawing.Point(528, 100);
            this.checkEdit5.Size = new System.Drawing.Size(125, 20);
            this.checkEdit5.Name = "checkEdit5";
            this.checkEdit5.Properties.Caption = "Group";
            this.checkEdit5.Checked = true;
            // 
            // panelFilters
            // 
            this.panelFilters.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelFilters.Height = 128;
            this.panelFilters.Name = "panelFilters";
            this.panelFilters.Controls.Add(this.btnSearch);
            this.panelFilters.Controls.Add(this.labelControl1);
            this.panelFilters.Controls.Add(this.lookUpEdit1);
            this.panelFilters.Controls.Add(this.checkEdit1);
            this.panelFilters.Controls.Add(this.checkEdit2);
            this.panelFilters.Controls.Add(this.checkEdit3);
            this.panelFilters.Controls.Add(this.checkEdit4);
            this.panelFilters.Controls.Add(this.checkEdit5);
            this.panelFilters.Controls.Add(this.labelControl2);
            this.panelFilters.Controls.Add(this.labelControl3);
            this.panelFilters.Controls.Add(this.labelControl4);
            this.panelFilters.Controls.Add(this.labelControl5);
            this.panelFilters.Controls.Add(this.labelControl6);
            this.panelFilters.Controls.Add(this.labelControl7);
            this.panelFilters.Controls.Add(this.labelControl8);
            this.panelFilters.Controls.Add(this.labelControl9);
            this.panelFilters.Controls.Add(this.lookUpEdit2);
            this.panelFilters.Controls.Add(this.lookUpEdit3);
            this.panelFilters.Controls.Add(this.lookUpEdit4);
            this.panelFilters.Controls.Add(this.lookUpEdit5);
            this.panelFilters.Controls.Add(this.lookUpEdit6);
            this.panelFilters.Controls.Add(this.dateEditFromDate);
            this.panelFilters.Controls.Add(this.dateEditToDate);
            this.panelFilters.Controls.Add(this.lookUpEdit7);
            this.panelFilters.Controls.Add(this.simpleButton7);
            this.panelFilters.Controls.Add(this.btnNew);
            // 
            // btnPreviousPage
            // 
            this.btnPreviousPage.Location = new System.Drawing.Point(8, 6);
            this.btnPreviousPage.Size = new System.Drawing.Size(30, 23);
            this.btnPreviousPage.Name = "btnPreviousPage";
            this.btnPreviousPage.Text = "<";
            // 
            // simpleButton1
            // 
            this.simpleButton1.Location = new System.Drawing.Point(44, 6);
            this.simpleButton1.Size = new System.Drawing.Size(30, 23);
            this.simpleButton1.Name = "simpleButton1";
            this.simpleButton1.Text = "1";
            // 
            // simpleButton2
            // 
            this.simpleButton2.Location = new System.Drawing.Point(80, 6);
            this.simpleButton2.Size = new System.Drawing.Size(30, 23);
            this.simpleButton2.Name = "simpleButton2";
            this.simpleButton2.Text = "2";
            // 
            // simpleButton3
            // 
            this.simpleButton3.Location = new System.Drawing.Point(116, 6);
            this.simpleButton3.Size = new System.Drawing.Size(30, 23);
            this.simpleButton3.Name = "simpleButton3";
            this.simpleButton3.Text = "3";
            // 
            // simpleButton4
            // 
            this.simpleButton4.Location = new System.Drawing.Point(152, 6);
            this.simpleButton4.Size = new System.Drawing.Size(30, 23);
            this.simpleButton4.Name = "simpleButton4";
            this.simpleButton4.Text = "4";
            // 
            // simpleButton5
            // 
            this.simpleButton5.Location = new System.Drawing.Point(188, 6);
            this.simpleButton5.Size = new System.Drawing.Size(30, 23);
            this.simpleButton5.Name = "simpleButton5";
            this.simpleButton5.Text = "5";
            // 
            // simpleButton6
            // 
            this.simpleButton6.Location = new System.Drawing.Point(224, 6);
            this.simpleButton6.Size = new System.Drawing.Size(30, 23);
            this.simpleButton6.Name = "simpleButton6";
            this.simpleButton6.Text = "6";
            // 
            // btnNextPage
            // 
            this.btnNextPage.Location = new System.Drawing.Point(260, 6);
            this.btnNextPage.Size = new System.Drawing.Size(30, 23);
            this.btnNextPage.Name = "btnNextPage";
            this.btnNextPage.Text = ">";
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(300, 10);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Text = "";
            // 
            // panelPages
            // 
            this.panelPages.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelPages.Height = 36;
            this.panelPages.Name = "panelPages";
            this.panelPages.Controls.Add(this.btnPreviousPage);
            this.panelPages.Controls.Add(this.simpleButton1);
            this.panelPages.Controls.Add(this.simpleButton2);
            this.panelPages.Controls.Add(this.simpleButton3);
            this.panelPages.Controls.Add(this.simpleButton4);
            this.panelPages.Controls.Add(this.simpleButton5);
            this.panelPages.Controls.Add(this.simpleButton6);
            this.panelPages.Controls.Add(this.btnNextPage);
            this.panelPages.Controls.Add(this.lblStatus);
            // 
            // gridControlHistory
            // 
            this.gridControlHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControlHistory.MainView = this.gridViewHistory;
            this.gridControlHistory.Name = "gridControlHistory";
            // 
            // gridViewHistory
            // 
            this.gridViewHistory.Name = "gridViewHistory";
            this.gridViewHistory.OptionsBehavior.Editable = false;
            this.gridViewHistory.OptionsView.ShowGroupPanel = false;
            // 
            // ViewHistoryControl
            // 
            this.Controls.Add(this.gridControlHistory);
            this.Controls.Add(this.panelPages);
            this.Controls.Add(this.panelFilters);
            this.Name = "ViewHistoryControl";
            this.Size = new System.Drawing.Size(900, 500);
            ((System.ComponentModel.ISupportInitialize)(this.gridControlHistory)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewHistory)).EndInit();
            this.panelFilters.ResumeLayout(false);
            this.panelFilters.PerformLayout();
            this.panelPages.ResumeLayout(false);
            this.panelPages.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel panelFilters;
        private System.Windows.Forms.Panel panelPages;
        private SimpleButton btnNew;
    }
}
