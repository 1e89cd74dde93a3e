using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.Model;

namespace BralaNex
{
    /// <summary>
    /// Equipment-Station editor.
    /// </summary>
    public partial class EditStation : EditForms.VentsimNotesForm
    {
        // ---- State -------------------------------------------------------

        private readonly System.Collections.Generic.List<BralaNex.Model.StationDataModel> _stations;
        /// <summary>
        /// Bytes of the photo as loaded, held apart from the picture editor so the stored image can
        /// be compared with or restored from what is on screen.
        /// </summary>
        private byte[] _originalImage;
        private string _originalImageExtension;
        /// <summary>
        /// Set when the user clears the photo, so that an empty picture editor means "delete the
        /// stored image" rather than "no image was ever loaded".
        /// </summary>
        private bool _imageRemoved;
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraLayout.LayoutControl layoutControl1;
        private DevExpress.XtraLayout.LayoutControlGroup Root;
        private DevExpress.XtraEditors.TextEdit stationTextEdit;
        private DevExpress.XtraEditors.SpinEdit locationEastingSpinEdit;
        private DevExpress.XtraEditors.MemoEdit EMemoEdit;
        private DevExpress.XtraEditors.CheckEdit showInfoCheckEdit;
        private DevExpress.XtraEditors.CheckEdit showGraphicsCheckEdit;
        private DevExpress.XtraEditors.SpinEdit xViewingOffSpinEdit;
        private DevExpress.XtraEditors.SpinEdit yViewingOffSpinEdit;
        private DevExpress.XtraEditors.SpinEdit bearingSpinEdit;
        private DevExpress.XtraEditors.SpinEdit zSpinEdit;
        private DevExpress.XtraEditors.SpinEdit locationNorthingSpinEdit;
        private DevExpress.XtraEditors.SpinEdit spinEdit1;
        private DevExpress.XtraEditors.SpinEdit spinEdit2;
        private DevExpress.XtraEditors.SpinEdit spinEdit3;
        private DevExpress.XtraEditors.TextEdit text3TextEdit;
        private DevExpress.XtraEditors.TextEdit text2TextEdit;
        private DevExpress.XtraEditors.TextEdit text1TextEdit;
        private DevExpress.XtraEditors.TextEdit photoPathTextEdit;
        private DevExpress.XtraEditors.TextEdit textEdit1;
        private DevExpress.XtraEditors.LookUpEdit categoryLookupEdit;
        private DevExpress.XtraEditors.LookUpEdit typeLookupEdit;
        private DevExpress.XtraEditors.LookUpEdit projectIdLookupEdit;
        private DevExpress.XtraEditors.LookUpEdit databaseNameLookupEdit;
        private DevExpress.XtraEditors.LookUpEdit caseNameLookupEdit;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem1;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem4;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem6;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem7;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem8;
        private DevExpress.XtraEditors.PictureEdit imagePictureEdit;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem14;
        private DevExpress.XtraEditors.SimpleButton changeImageButton;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem16;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem17;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem20;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem3;
        private DevExpress.XtraLayout.SimpleLabelItem layoutControlItem19;
        private DevExpress.XtraLayout.SimpleLabelItem layoutControlItem111;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup6;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup14;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem18;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem2;
        private DevExpress.XtraEditors.RadioGroup ventilationRadioGroup;
        private DevExpress.XtraEditors.SimpleButton cancelButton;
        private DevExpress.XtraEditors.SimpleButton saveButton;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem22;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem26;
        private DevExpress.XtraLayout.SimpleLabelItem layoutControlItem24;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem8;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem9;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem10;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup3;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem35;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem36;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem39;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup9;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem29;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem28;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem30;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem31;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup13;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup15;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem10;
        private DevExpress.XtraEditors.SimpleButton exportLocationButton;
        private DevExpress.XtraEditors.SimpleButton exportButton;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem34;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem33;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem9;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem38;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem37;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem11;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem21;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem27;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem12;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem13;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem15;
        private DevExpress.XtraEditors.SimpleButton simpleButton1;
        private DevExpress.XtraEditors.SimpleButton simpleButton2;
        private DevExpress.XtraEditors.SimpleButton simpleButton3;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem2;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem3;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem5;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem25;
        private DevExpress.XtraEditors.SimpleButton refreshLocationButton;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem40;
        private Controls.BearingControl bearingControl1;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem23;
        private DevExpress.XtraLayout.SimpleLabelItem emptySpaceItem5;
        private DevExpress.XtraLayout.SimpleLabelItem emptySpaceItem4;
        private DevExpress.XtraEditors.SimpleButton browseImageButton;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem32;

        // ---- Designer-friendly parameterless constructor -----------------
        public EditStation()
        {
        }

        // ---- Production constructor
        public EditStation(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups, StationDataModel station = null)
        {
        }

        // 2-arg overload.
        public EditStation(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups)
        {
        }

        // ---- LoadDataAsync -----------------------------------------------

        protected override async Task LoadDataAsync()
        {
            // With no existing entity the form opens blank, for a new station.
            if (ExistingEntity != null)
            {
                // Fields are bound before the photo and table work starts, so the text and lookup
                // values appear first.
                BindStation(ExistingEntity);
            }

            // Skipped in the designer, where there is no data access and no image store to read
            // from.
            if (!DesignMode)
            {
                // Started without awaiting so the form shows before the photo arrives; any
                // exception from this task is not observed here, so LoadImageAsync has to handle
                // its own failures.
                _ = LoadImageAsync();

                // The returned task is neither awaited nor stored, so the form keeps loading while
                // the table is created, and a failure here never reaches this method.
                NotesDataAccess.WithRetriesOnBusy(() => NotesDataAccess.CreateTableAsync<StationDataModel>());
            }

            // Keeps the async signature the base class expects while everything above either runs
            // synchronously or is left to finish in the background.
            await Task.CompletedTask;
        }

        /// <summary>
        /// An async void event handler: an exception thrown by the export is raised on the UI
        /// thread's synchronization context and is not caught here.
        /// </summary>
        private async void ExportButton_Click(object sender, EventArgs e)
        {
            // Exports the entity the form was opened with, not the values being edited, so unsaved
            // edits are not part of the export; with no existing entity this passes null.
            await ExportStationAsync(ExistingEntity);
        }

        /// <summary>
        /// Closes without saving; edits made on the form are dropped.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e) => Close();

        protected override void Dispose(bool disposing)
        {
            // Components are released only on an explicit dispose; during finalization the managed
            // components may already have been collected.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Called in both cases so the base form releases its own handles.
            base.Dispose(disposing);
        }
    }
}
