using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;

namespace BralaNex
{
    partial class EditRecords
    {
        private LabelControl labelStation;
        private LabelControl labelDate;
        private LabelControl labelReason;
        private LabelControl labelActivity;
        private LabelControl labelSiteStatus;
        private LabelControl labelRespiratoryProtection;
        private LabelControl labelPersonnel;
        private LabelControl labelComments;

        /// <summary>
        /// Lays out the record's fields above the grid of its record-type values, with Save and
        /// Cancel below; the bottom strip stays free for the status line.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.layoutControl1 = new LayoutControl();
            this.labelStation = new LabelControl();
            this.stationIdLookUpEdit = new LookUpEdit();
            this.labelDate = new LabelControl();
            this.timeEdit1 = new TimeEdit();
            this.labelReason = new LabelControl();
            this.reasonIdLookUpEdit = new LookUpEdit();
            this.labelActivity = new LabelControl();
            this.lookUpEdit1 = new LookUpEdit();
            this.labelSiteStatus = new LabelControl();
            this.lookUpEdit2 = new LookUpEdit();
            this.labelRespiratoryProtection = new LabelControl();
            this.lookUpEdit3 = new LookUpEdit();
            this.labelPersonnel = new LabelControl();
            this.spinEdit1 = new SpinEdit();
            this.labelComments = new LabelControl();
            this.memoEdit1 = new MemoEdit();
            this.gridControl1 = new GridControl();
            this.gridView1 = new GridView();
            this.simpleButton1 = new SimpleButton();
            this.simpleButton2 = new SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.layoutControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labels and editors, two to a row
            // 
            this.labelStation.Location = new Point(12, 15);
            this.labelStation.Text = "Station";
            this.stationIdLookUpEdit.Location = new Point(130, 12);
            this.stationIdLookUpEdit.Size = new Size(170, 20);
            this.stationIdLookUpEdit.Name = "stationIdLookUpEdit";
            this.labelDate.Location = new Point(320, 15);
            this.labelDate.Text = "Date and Time";
            this.timeEdit1.Location = new Point(438, 12);
            this.timeEdit1.Size = new Size(170, 20);
            this.timeEdit1.Name = "timeEdit1";
            this.timeEdit1.Format = DateTimePickerFormat.Custom;
            this.timeEdit1.CustomFormat = "yyyy-MM-dd HH:mm";
            this.labelReason.Location = new Point(12, 45);
            this.labelReason.Text = "Reason";
            this.reasonIdLookUpEdit.Location = new Point(130, 42);
            this.reasonIdLookUpEdit.Size = new Size(170, 20);
            this.reasonIdLookUpEdit.Name = "reasonIdLookUpEdit";
            this.labelActivity.Location = new Point(320, 45);
            this.labelActivity.Text = "Activity";
            this.lookUpEdit1.Location = new Point(438, 42);
            this.lookUpEdit1.Size = new Size(170, 20);
            this.lookUpEdit1.Name = "lookUpEdit1";
            this.labelSiteStatus.Location = new Point(12, 75);
            this.labelSiteStatus.Text = "Site Status";
            this.lookUpEdit2.Location = new Point(130, 72);
            this.lookUpEdit2.Size = new Size(170, 20);
            this.lookUpEdit2.Name = "lookUpEdit2";
            this.labelRespiratoryProtection.Location = new Point(320, 75);
            this.labelRespiratoryProtection.Text = "Resp. Protection";
            this.lookUpEdit3.Location = new Point(438, 72);
            this.lookUpEdit3.Size = new Size(170, 20);
            this.lookUpEdit3.Name = "lookUpEdit3";
            this.labelPersonnel.Location = new Point(12, 105);
            this.labelPersonnel.Text = "Personnel Present";
            this.spinEdit1.Location = new Point(130, 102);
            this.spinEdit1.Size = new Size(80, 20);
            this.spinEdit1.Name = "spinEdit1";
            this.spinEdit1.Minimum = 0;
            this.spinEdit1.DecimalPlaces = 0;
            this.labelComments.Location = new Point(12, 135);
            this.labelComments.Text = "Comments";
            this.memoEdit1.Location = new Point(130, 132);
            this.memoEdit1.Size = new Size(478, 56);
            this.memoEdit1.Name = "memoEdit1";
            this.memoEdit1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // 
            // gridControl1: the record-type values
            // 
            this.gridControl1.Location = new Point(12, 200);
            this.gridControl1.Size = new Size(596, 220);
            this.gridControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsView.ShowGroupPanel = false;
            this.gridView1.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            this.gridView1.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridView1_CellValueChanged);
            this.gridView1.KeyDown += new KeyEventHandler(this.gridView1_KeyDown);
            this.gridView1.RowDeleting += new DevExpress.Data.RowDeletingEventHandler(this.recordTypesGridView_RowDeleting);
            // 
            // simpleButton1: Save, simpleButton2: Cancel
            // 
            this.simpleButton1.Location = new Point(408, 430);
            this.simpleButton1.Size = new Size(95, 25);
            this.simpleButton1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.simpleButton1.Name = "simpleButton1";
            this.simpleButton1.Text = "Save";
            this.simpleButton1.Click += new System.EventHandler(this.SaveButton_Click);
            this.simpleButton2.Location = new Point(513, 430);
            this.simpleButton2.Size = new Size(95, 25);
            this.simpleButton2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.simpleButton2.Name = "simpleButton2";
            this.simpleButton2.Text = "Cancel";
            this.simpleButton2.DialogResult = DialogResult.Cancel;
            this.simpleButton2.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // layoutControl1
            // 
            this.layoutControl1.Location = new Point(0, 0);
            this.layoutControl1.Size = new Size(620, 466);
            this.layoutControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.Controls.AddRange(new Control[] {
                this.labelStation, this.stationIdLookUpEdit, this.labelDate, this.timeEdit1,
                this.labelReason, this.reasonIdLookUpEdit, this.labelActivity, this.lookUpEdit1,
                this.labelSiteStatus, this.lookUpEdit2, this.labelRespiratoryProtection, this.lookUpEdit3,
                this.labelPersonnel, this.spinEdit1, this.labelComments, this.memoEdit1,
                this.gridControl1, this.simpleButton1, this.simpleButton2 });
            // 
            // EditRecords
            // 
            this.CancelButton = this.simpleButton2;
            this.ClientSize = new Size(620, 488);
            this.Controls.Add(this.layoutControl1);
            this.Name = "EditRecords";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Record";
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.layoutControl1.ResumeLayout(false);
            this.layoutControl1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
