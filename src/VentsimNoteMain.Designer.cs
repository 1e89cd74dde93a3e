namespace BralaNex
{
    partial class VentsimNoteMain
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the notes, note editor, data and audit tabs.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.deleteNoteBtn = new DevExpress.XtraEditors.SimpleButton();
            this.undoBtn = new DevExpress.XtraEditors.SimpleButton();
            this.searchToggleBtn = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.btnMarkRead = new DevExpress.XtraEditors.SimpleButton();
            this.btnFilterReset = new DevExpress.XtraEditors.SimpleButton();
            this.btnFilterSearch = new DevExpress.XtraEditors.SimpleButton();
            this.btnFilterSearch2 = new DevExpress.XtraEditors.SimpleButton();
            this.btnSave = new DevExpress.XtraEditors.SimpleButton();
            this.labelPvt1 = new DevExpress.XtraEditors.LabelControl();
            this.labelPvt2 = new DevExpress.XtraEditors.LabelControl();
            this.btnMarkReadMulti = new DevExpress.XtraEditors.SimpleButton();
            this.xtraTabControl1 = new DevExpress.XtraTab.XtraTabControl();
            this.tabNFM = new DevExpress.XtraTab.XtraTabPage();
            this.frameEditor = new DevExpress.XtraTab.XtraTabPage();
            this.tabData = new DevExpress.XtraTab.XtraTabPage();
            this.auditTrail = new ViewHistoryControl();
            this.frameGrid = new DevExpress.XtraEditors.GroupControl();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.AuditTab = new DevExpress.XtraTab.XtraTabPage();
            this.cmdMenuDelete = new DevExpress.XtraEditors.SimpleButton();
            this.lblMip = new DevExpress.XtraEditors.LabelControl();
            this.txtMonoSystem = new DevExpress.XtraEditors.TextEdit();
            this.cmdMenuEdit = new DevExpress.XtraEditors.SimpleButton();
            this.lblNotesFor = new DevExpress.XtraEditors.LabelControl();
            this.notesForMeOnly = new DevExpress.XtraEditors.RadioGroup();
            this.btnRefresh = new DevExpress.XtraEditors.SimpleButton();
            this.cmdUndo = new DevExpress.XtraEditors.SimpleButton();
            this.cmdResearch = new DevExpress.XtraEditors.SimpleButton();
            this.txtNote = new DevExpress.XtraEditors.MemoEdit();
            this.NoteLabelControl = new DevExpress.XtraEditors.LabelControl();
            this.lblNoteDate = new DevExpress.XtraEditors.LabelControl();
            this.lblNoteAuthor = new DevExpress.XtraEditors.LabelControl();
            this.planeAndStationGridControl1 = new ViewStationsControl();
            this.noEndDateBtn = new DevExpress.XtraEditors.SimpleButton();
            this.showHistoryBtn = new DevExpress.XtraEditors.SimpleButton();
            this.addHistoryBtn = new DevExpress.XtraEditors.SimpleButton();
            this.storeAndCloseButton = new DevExpress.XtraEditors.SimpleButton();
            this.PlaneStationPopup = new System.Windows.Forms.Panel();
            this.btnClosePopup = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancelPlane = new DevExpress.XtraEditors.SimpleButton();
            this.btnPlaneSelect = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancelStation = new DevExpress.XtraEditors.SimpleButton();
            this.StationPopup = new System.Windows.Forms.Panel();
            this.btnStationSelect = new DevExpress.XtraEditors.SimpleButton();
            this.timerData = new System.Windows.Forms.Timer(this.components);
            this.timerDisableLastUser = new System.Windows.Forms.Timer(this.components);
            this.xtraTabControl1.SuspendLayout();
            this.tabNFM.SuspendLayout();
            this.frameEditor.SuspendLayout();
            this.tabData.SuspendLayout();
            this.AuditTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // deleteNoteBtn
            // 
            this.deleteNoteBtn.Location = new System.Drawing.Point(372, 440);
            this.deleteNoteBtn.Size = new System.Drawing.Size(110, 25);
            this.deleteNoteBtn.Name = "deleteNoteBtn";
            this.deleteNoteBtn.Text = "Delete";
            this.deleteNoteBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            // 
            // undoBtn
            // 
            this.undoBtn.Location = new System.Drawing.Point(252, 440);
            this.undoBtn.Size = new System.Drawing.Size(110, 25);
            this.undoBtn.Name = "undoBtn";
            this.undoBtn.Text = "Undo";
            this.undoBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            // 
            // searchToggleBtn
            // 
            this.searchToggleBtn.Location = new System.Drawing.Point(340, 12);
            this.searchToggleBtn.Size = new System.Drawing.Size(110, 25);
            this.searchToggleBtn.Name = "searchToggleBtn";
            this.searchToggleBtn.Text = "Search";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(492, 440);
            this.btnCancel.Size = new System.Drawing.Size(110, 25);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            // 
            // btnMarkRead
            // 
            this.btnMarkRead.Location = new System.Drawing.Point(12, 480);
            this.btnMarkRead.Size = new System.Drawing.Size(110, 25);
            this.btnMarkRead.Name = "btnMarkRead";
            this.btnMarkRead.Text = "Mark Read";
            this.btnMarkRead.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            // 
            // btnFilterReset
            // 
            this.btnFilterReset.Location = new System.Drawing.Point(580, 12);
            this.btnFilterReset.Size = new System.Drawing.Size(110, 25);
            this.btnFilterReset.Name = "btnFilterReset";
            this.btnFilterReset.Text = "Reset";
            // 
            // btnFilterSearch
            // 
            this.btnFilterSearch.Location = new System.Drawing.Point(460, 12);
            this.btnFilterSearch.Size = new System.Drawing.Size(110, 25);
            this.btnFilterSearch.Name = "btnFilterSearch";
            this.btnFilterSearch.Text = "Search";
            // 
            // btnFilterSearch2
            // 
            this.btnFilterSearch2.Location = new System.Drawing.Point(372, 392);
            this.btnFilterSearch2.Size = new System.Drawing.Size(110, 25);
            this.btnFilterSearch2.Name = "btnFilterSearch2";
            this.btnFilterSearch2.Text = "Search";
            this.btnFilterSearch2.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(12, 440);
            this.btnSave.Size = new System.Drawing.Size(110, 25);
            this.btnSave.Name = "btnSave";
            this.btnSave.Text = "Save";
            this.btnSave.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            // 
            // labelPvt1
            // 
            this.labelPvt1.Location = new System.Drawing.Point(340, 356);
            this.labelPvt1.Name = "labelPvt1";
            this.labelPvt1.Text = "";
            this.labelPvt1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            // 
            // labelPvt2
            // 
            this.labelPvt2.Location = new System.Drawing.Point(540, 356);
            this.labelPvt2.Name = "labelPvt2";
            this.labelPvt2.Text = "";
            this.labelPvt2.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            // 
            // btnMarkReadMulti
            // 
            this.btnMarkReadMulti.Location = new System.Drawing.Point(132, 480);
            this.btnMarkReadMulti.Size = new System.Drawing.Size(110, 25);
            this.btnMarkReadMulti.Name = "btnMarkReadMulti";
            this.btnMarkReadMulti.Text = "Mark All Read";
            this.btnMarkReadMulti.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            // 
            // auditTrail
            // 
            this.auditTrail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.auditTrail.Name = "auditTrail";
            // 
            // frameGrid
            // 
            this.frameGrid.Location = new System.Drawing.Point(12, 48);
            this.frameGrid.Size = new System.Drawing.Size(840, 420);
            this.frameGrid.Name = "frameGrid";
            this.frameGrid.Text = "Notes";
            this.frameGrid.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Location = new System.Drawing.Point(820, 8);
            this.pictureBox2.Size = new System.Drawing.Size(32, 32);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            // 
            // cmdMenuDelete
            // 
            this.cmdMenuDelete.Location = new System.Drawing.Point(372, 480);
            this.cmdMenuDelete.Size = new System.Drawing.Size(110, 25);
            this.cmdMenuDelete.Name = "cmdMenuDelete";
            this.cmdMenuDelete.Text = "Delete";
            this.cmdMenuDelete.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            // 
            // lblMip
            // 
            this.lblMip.Location = new System.Drawing.Point(12, 356);
            this.lblMip.Name = "lblMip";
            this.lblMip.Text = "System:";
            this.lblMip.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            // 
            // txtMonoSystem
            // 
            this.txtMonoSystem.Location = new System.Drawing.Point(80, 352);
            this.txtMonoSystem.Size = new System.Drawing.Size(240, 20);
            this.txtMonoSystem.Name = "txtMonoSystem";
            this.txtMonoSystem.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            // 
            // cmdMenuEdit
            // 
            this.cmdMenuEdit.Location = new System.Drawing.Point(252, 480);
            this.cmdMenuEdit.Size = new System.Drawing.Size(110, 25);
            this.cmdMenuEdit.Name = "cmdMenuEdit";
            this.cmdMenuEdit.Text = "Edit";
            this.cmdMenuEdit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            // 
            // lblNotesFor
            // 
            this.lblNotesFor.Location = new System.Drawing.Point(12, 16);
            this.lblNotesFor.Name = "lblNotesFor";
            this.lblNotesFor.Text = "Notes for:";
            // 
            // notesForMeOnly
            // 
            this.notesForMeOnly.Location = new System.Drawing.Point(80, 8);
            this.notesForMeOnly.Size = new System.Drawing.Size(240, 32);
            this.notesForMeOnly.Name = "notesForMeOnly";
            this.notesForMeOnly.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(true, "Me"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(false, "Everyone")});
            this.notesForMeOnly.EditValue = true;
            // 
            // btnRefresh
            // 
            this.btnRefresh.Location = new System.Drawing.Point(742, 480);
            this.btnRefresh.Size = new System.Drawing.Size(110, 25);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            // 
            // cmdUndo
            // 
            this.cmdUndo.Location = new System.Drawing.Point(492, 480);
            this.cmdUndo.Size = new System.Drawing.Size(110, 25);
            this.cmdUndo.Name = "cmdUndo";
            this.cmdUndo.Text = "Undo";
            this.cmdUndo.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            // 
            // cmdResearch
            // 
            this.cmdResearch.Location = new System.Drawing.Point(612, 480);
            this.cmdResearch.Size = new System.Drawing.Size(110, 25);
            this.cmdResearch.Name = "cmdResearch";
            this.cmdResearch.Text = "Search Again";
            this.cmdResearch.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            // 
            // txtNote
            // 
            this.txtNote.Location = new System.Drawing.Point(12, 40);
            this.txtNote.Size = new System.Drawing.Size(840, 300);
            this.txtNote.Name = "txtNote";
            this.txtNote.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            // 
            // NoteLabelControl
            // 
            this.NoteLabelControl.Location = new System.Drawing.Point(12, 16);
            this.NoteLabelControl.Name = "NoteLabelControl";
            this.NoteLabelControl.Text = "Note";
            // 
            // lblNoteDate
            // 
            this.lblNoteDate.Location = new System.Drawing.Point(120, 16);
            this.lblNoteDate.Name = "lblNoteDate";
            this.lblNoteDate.Text = "Date:";
            // 
            // lblNoteAuthor
            // 
            this.lblNoteAuthor.Location = new System.Drawing.Point(320, 16);
            this.lblNoteAuthor.Name = "lblNoteAuthor";
            this.lblNoteAuthor.Text = "Author:";
            // 
            // planeAndStationGridControl1
            // 
            this.planeAndStationGridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.planeAndStationGridControl1.Name = "planeAndStationGridControl1";
            // 
            // noEndDateBtn
            // 
            this.noEndDateBtn.Location = new System.Drawing.Point(252, 392);
            this.noEndDateBtn.Size = new System.Drawing.Size(110, 25);
            this.noEndDateBtn.Name = "noEndDateBtn";
            this.noEndDateBtn.Text = "No End Date";
            this.noEndDateBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            // 
            // showHistoryBtn
            // 
            this.showHistoryBtn.Location = new System.Drawing.Point(12, 392);
            this.showHistoryBtn.Size = new System.Drawing.Size(110, 25);
            this.showHistoryBtn.Name = "showHistoryBtn";
            this.showHistoryBtn.Text = "Show History";
            this.showHistoryBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            // 
            // addHistoryBtn
            // 
            this.addHistoryBtn.Location = new System.Drawing.Point(132, 392);
            this.addHistoryBtn.Size = new System.Drawing.Size(110, 25);
            this.addHistoryBtn.Name = "addHistoryBtn";
            this.addHistoryBtn.Text = "Add History";
            this.addHistoryBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            // 
            // storeAndCloseButton
            // 
            this.storeAndCloseButton.Location = new System.Drawing.Point(132, 440);
            this.storeAndCloseButton.Size = new System.Drawing.Size(110, 25);
            this.storeAndCloseButton.Name = "storeAndCloseButton";
            this.storeAndCloseButton.Text = "Store and Close";
            this.storeAndCloseButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            // 
            // PlaneStationPopup
            // 
            this.PlaneStationPopup.Location = new System.Drawing.Point(300, 150);
            this.PlaneStationPopup.Size = new System.Drawing.Size(280, 80);
            this.PlaneStationPopup.Name = "PlaneStationPopup";
            this.PlaneStationPopup.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.PlaneStationPopup.Visible = false;
            this.PlaneStationPopup.Controls.Add(this.btnPlaneSelect);
            this.PlaneStationPopup.Controls.Add(this.btnCancelPlane);
            this.PlaneStationPopup.Controls.Add(this.btnClosePopup);
            // 
            // btnClosePopup
            // 
            this.btnClosePopup.Location = new System.Drawing.Point(184, 44);
            this.btnClosePopup.Size = new System.Drawing.Size(80, 25);
            this.btnClosePopup.Name = "btnClosePopup";
            this.btnClosePopup.Text = "Close";
            // 
            // btnCancelPlane
            // 
            this.btnCancelPlane.Location = new System.Drawing.Point(96, 44);
            this.btnCancelPlane.Size = new System.Drawing.Size(80, 25);
            this.btnCancelPlane.Name = "btnCancelPlane";
            this.btnCancelPlane.Text = "Cancel";
            // 
            // btnPlaneSelect
            // 
            this.btnPlaneSelect.Location = new System.Drawing.Point(8, 44);
            this.btnPlaneSelect.Size = new System.Drawing.Size(80, 25);
            this.btnPlaneSelect.Name = "btnPlaneSelect";
            this.btnPlaneSelect.Text = "Select";
            // 
            // btnCancelStation
            // 
            this.btnCancelStation.Location = new System.Drawing.Point(96, 44);
            this.btnCancelStation.Size = new System.Drawing.Size(80, 25);
            this.btnCancelStation.Name = "btnCancelStation";
            this.btnCancelStation.Text = "Cancel";
            // 
            // StationPopup
            // 
            this.StationPopup.Location = new System.Drawing.Point(300, 250);
            this.StationPopup.Size = new System.Drawing.Size(280, 80);
            this.StationPopup.Name = "StationPopup";
            this.StationPopup.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.StationPopup.Visible = false;
            this.StationPopup.Controls.Add(this.btnStationSelect);
            this.StationPopup.Controls.Add(this.btnCancelStation);
            // 
            // btnStationSelect
            // 
            this.btnStationSelect.Location = new System.Drawing.Point(8, 44);
            this.btnStationSelect.Size = new System.Drawing.Size(80, 25);
            this.btnStationSelect.Name = "btnStationSelect";
            this.btnStationSelect.Text = "Select";
            // 
            // tabNFM
            // 
            this.tabNFM.Size = new System.Drawing.Size(872, 531);
            this.tabNFM.Controls.Add(this.lblNotesFor);
            this.tabNFM.Controls.Add(this.notesForMeOnly);
            this.tabNFM.Controls.Add(this.pictureBox2);
            this.tabNFM.Controls.Add(this.searchToggleBtn);
            this.tabNFM.Controls.Add(this.btnFilterSearch);
            this.tabNFM.Controls.Add(this.btnFilterReset);
            this.tabNFM.Controls.Add(this.frameGrid);
            this.tabNFM.Controls.Add(this.btnMarkRead);
            this.tabNFM.Controls.Add(this.btnMarkReadMulti);
            this.tabNFM.Controls.Add(this.cmdMenuEdit);
            this.tabNFM.Controls.Add(this.cmdMenuDelete);
            this.tabNFM.Controls.Add(this.cmdUndo);
            this.tabNFM.Controls.Add(this.cmdResearch);
            this.tabNFM.Controls.Add(this.btnRefresh);
            this.tabNFM.Name = "tabNFM";
            this.tabNFM.Text = "Notes For Me";
            // 
            // frameEditor
            // 
            this.frameEditor.Size = new System.Drawing.Size(872, 531);
            this.frameEditor.Controls.Add(this.NoteLabelControl);
            this.frameEditor.Controls.Add(this.lblNoteDate);
            this.frameEditor.Controls.Add(this.lblNoteAuthor);
            this.frameEditor.Controls.Add(this.txtNote);
            this.frameEditor.Controls.Add(this.lblMip);
            this.frameEditor.Controls.Add(this.txtMonoSystem);
            this.frameEditor.Controls.Add(this.labelPvt1);
            this.frameEditor.Controls.Add(this.labelPvt2);
            this.frameEditor.Controls.Add(this.showHistoryBtn);
            this.frameEditor.Controls.Add(this.addHistoryBtn);
            this.frameEditor.Controls.Add(this.noEndDateBtn);
            this.frameEditor.Controls.Add(this.btnFilterSearch2);
            this.frameEditor.Controls.Add(this.btnSave);
            this.frameEditor.Controls.Add(this.storeAndCloseButton);
            this.frameEditor.Controls.Add(this.undoBtn);
            this.frameEditor.Controls.Add(this.deleteNoteBtn);
            this.frameEditor.Controls.Add(this.btnCancel);
            this.frameEditor.Name = "frameEditor";
            this.frameEditor.Text = "Note";
            // 
            // tabData
            // 
            this.tabData.Size = new System.Drawing.Size(872, 531);
            this.tabData.Controls.Add(this.PlaneStationPopup);
            this.tabData.Controls.Add(this.StationPopup);
            this.tabData.Controls.Add(this.planeAndStationGridControl1);
            this.tabData.Name = "tabData";
            this.tabData.Text = "Data";
            // 
            // AuditTab
            // 
            this.AuditTab.Size = new System.Drawing.Size(872, 531);
            this.AuditTab.Controls.Add(this.auditTrail);
            this.AuditTab.Name = "AuditTab";
            this.AuditTab.Text = "Audit";
            // 
            // xtraTabControl1
            // 
            this.xtraTabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xtraTabControl1.Name = "xtraTabControl1";
            this.xtraTabControl1.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabNFM,
            this.frameEditor,
            this.tabData,
            this.AuditTab});
            this.xtraTabControl1.SelectedTabPage = this.tabNFM;
            // 
            // timerData
            // 
            this.timerData.Enabled = true;
            this.timerData.Interval = 60000;
            // 
            // timerDisableLastUser
            // 
            this.timerDisableLastUser.Interval = 5000;
            // 
            // VentsimNoteMain
            // 
            this.ClientSize = new System.Drawing.Size(880, 560);
            this.Controls.Add(this.xtraTabControl1);
            this.Name = "VentsimNoteMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Notes";
            this.tabNFM.ResumeLayout(false);
            this.frameEditor.ResumeLayout(false);
            this.tabData.ResumeLayout(false);
            this.AuditTab.ResumeLayout(false);
            this.xtraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Timer timerData;
        private System.Windows.Forms.Timer timerDisableLastUser;
        private DevExpress.XtraEditors.SimpleButton deleteNoteBtn;
        private DevExpress.XtraEditors.SimpleButton undoBtn;
        private DevExpress.XtraEditors.SimpleButton searchToggleBtn;
        private DevExpress.XtraEditors.SimpleButton btnCancel;
        private DevExpress.XtraEditors.SimpleButton btnMarkRead;
        private DevExpress.XtraEditors.SimpleButton btnFilterReset;
        private DevExpress.XtraEditors.SimpleButton btnFilterSearch;
        private DevExpress.XtraEditors.SimpleButton btnFilterSearch2;
        private DevExpress.XtraEditors.SimpleButton btnSave;
        private DevExpress.XtraEditors.LabelControl labelPvt1;
        private DevExpress.XtraEditors.LabelControl labelPvt2;
        private DevExpress.XtraEditors.SimpleButton btnMarkReadMulti;
        private DevExpress.XtraTab.XtraTabControl xtraTabControl1;
        private DevExpress.XtraTab.XtraTabPage tabNFM;
        private DevExpress.XtraTab.XtraTabPage frameEditor;
        private DevExpress.XtraTab.XtraTabPage tabData;
        private ViewHistoryControl auditTrail;
        private DevExpress.XtraEditors.GroupControl frameGrid;
        private System.Windows.Forms.PictureBox pictureBox2;
        private DevExpress.XtraTab.XtraTabPage AuditTab;
        private DevExpress.XtraEditors.SimpleButton cmdMenuDelete;
        private DevExpress.XtraEditors.LabelControl lblMip;
        private DevExpress.XtraEditors.TextEdit txtMonoSystem;
        private DevExpress.XtraEditors.SimpleButton cmdMenuEdit;
        private DevExpress.XtraEditors.LabelControl lblNotesFor;
        private DevExpress.XtraEditors.RadioGroup notesForMeOnly;
        private DevExpress.XtraTab.XtraTabPage tabAudit;
        private DevExpress.XtraEditors.SimpleButton btnRefresh;
        private DevExpress.XtraEditors.SimpleButton cmdUndo;
        private DevExpress.XtraEditors.SimpleButton cmdResearch;
        private DevExpress.XtraEditors.MemoEdit txtNote;
        private DevExpress.XtraEditors.LabelControl NoteLabelControl;
        private DevExpress.XtraEditors.LabelControl lblNoteDate;
        private DevExpress.XtraEditors.LabelControl lblNoteAuthor;
        private ViewStationsControl planeAndStationGridControl1;
        private DevExpress.XtraEditors.SimpleButton noEndDateBtn;
        private DevExpress.XtraEditors.SimpleButton showHistoryBtn;
        private DevExpress.XtraEditors.SimpleButton addHistoryBtn;
        private DevExpress.XtraEditors.SimpleButton storeAndCloseButton;
        private System.Windows.Forms.Panel PlaneStationPopup;
        private DevExpress.XtraEditors.SimpleButton btnClosePopup;
        private DevExpress.XtraEditors.SimpleButton btnCancelPlane;
        private DevExpress.XtraEditors.SimpleButton btnPlaneSelect;
        private DevExpress.XtraEditors.SimpleButton btnCancelStation;
        private System.Windows.Forms.Panel StationPopup;
        private DevExpress.XtraEditors.SimpleButton btnStationSelect;
    }
}
