namespace BralaNex
{
    partial class VentsimNoteMain
    {
        private System.ComponentModel.IContainer components;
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
        private DevExpress.XtraEditors.SimpleButton kryptonButton12;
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
