/*
 * Shows a dialog that edits one equipment station, either the one passed in or a new one recorded
 * by the signed-in user. The constructor wraps that station in a one-item list, which is the form
 * the save call takes. LoadDataAsync fills the lookup lists, binds each editor to the station
 * through BindingSource, and then starts the photo fetch without waiting for it. Browsing picks an
 * image file, shows it and puts its path in a read-only box. Save checks the required fields and
 * stores the list. Only when the station comes back stored does it upload the chosen photo under a
 * name built from the station id, and then it closes with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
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
        private byte[] _originalImage;
        private string _originalImageExtension;
        private bool _imageRemoved;
        /// <summary>
        /// Container created in InitializeComponent and disposed with the form in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraLayout.LayoutControl layoutControl1;
        private DevExpress.XtraLayout.LayoutControlGroup Root;
        private DevExpress.XtraEditors.TextEdit stationTextEdit;
        private DevExpress.XtraEditors.SpinEdit locationEastingSpinEdit;
        private DevExpress.XtraEditors.MemoEdit descriptionMemoEdit;
        private DevExpress.XtraEditors.CheckEdit temporaryCheckEdit;
        private DevExpress.XtraEditors.CheckEdit archivedCheckEdit;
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
        private DevExpress.XtraEditors.LookUpEdit mineLookupEdit;
        private DevExpress.XtraEditors.LookUpEdit groupLookupEdit;
        private DevExpress.XtraEditors.LookUpEdit levelLookupEdit;
        private DevExpress.XtraEditors.LookUpEdit areaUnitLookupEdit;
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

        /// <summary>
        /// The station the form was opened with; null for a new station.
        /// </summary>
        private StationDataModel ExistingEntity { get; }

        // ---- Designer-friendly parameterless constructor -----------------
        public EditStation() : this(null, null, null)
        {
        }

        // ---- Production constructor
        public EditStation(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups, StationDataModel station = null)
            : base(notesDataAccess, ventsimNoteLookups)
        {
            // Creates the editors and attaches the button handlers; it must run before anything
            // here touches a control.
            InitializeComponent();
            // A null value here means a new station; LoadImageAsync reads it to decide whether
            // there is a stored photo to fetch.
            ExistingEntity = station;
            // The one station edited here, in the list form the save takes; a new one is recorded
            // by the signed-in user.
            _stations = new List<StationDataModel> { station ?? new StationDataModel { RecordedById = notesDataAccess?.UserId ?? Guid.Empty } };
        }

        // 2-arg overload.
        public EditStation(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups)
            : this(notesDataAccess, ventsimNoteLookups, null)
        {
        }

        // ---- LoadDataAsync -----------------------------------------------

        protected override async Task LoadDataAsync()
        {
            // The lists the lookups choose from come first, so the bound ids show as names.
            await Lookups.PrepareLookup(DataAccess.GetAllMines, mineLookupEdit, "Id", "Name");
            await Lookups.PrepareLookup(DataAccess.GetAllGroups, groupLookupEdit, "Id", "Name");
            await Lookups.PrepareLookup(DataAccess.GetAllLevels, levelLookupEdit, "Id", "Name");
            // The area units come as a prepared editor, and only its value member, display member
            // and data source are copied onto the form's own lookup, so the form keeps its
            // existing control.
            var areaUnits = await Lookups.GetAreaUnitLookupEditor();
            areaUnitLookupEdit.Properties.ValueMember = areaUnits.ValueMember;
            areaUnitLookupEdit.Properties.DisplayMember = areaUnits.DisplayMember;
            areaUnitLookupEdit.Properties.DataSource = areaUnits.DataSource;

            // With no existing entity the form opens blank, bound to the new station.
            // Fields are bound before the photo work starts, so the text and lookup values
            // appear first.
            BindStation(_stations[0]);

            // The designer builds the form with the parameterless constructor, which passes no
            // data access, so the photo fetch is skipped there.
            if (!DesignMode)
            {
                // The task is discarded, so the form finishes loading while the photo is still
                // being fetched. LoadImageAsync catches exceptions from the fetch itself, so a
                // failed fetch is logged rather than left unobserved.
                _ = LoadImageAsync();
            }
        }

        /// <summary>
        /// Each editor shows and sets one field of the station.
        /// </summary>
        private void BindStation(StationDataModel station)
        {
            // The data source is set before any binding is added, so each binding resolves its
            // field name against this station.
            BindingSource.DataSource = station;
            void Bind(Control editor, string field)
            {
                // With OnPropertyChanged the value is written into the station as soon as the
                // editor changes, not when focus leaves it, so the station is current when Save
                // reads it. For example, a spin holding the decimal 12.5 bound to a double? field
                // has a desired type of double?. The Parse step takes its underlying type, double,
                // and Convert.ChangeType yields 12.5 as a double. A null or DBNull value is passed
                // on as null.
                var binding = editor.DataBindings.Add("EditValue", BindingSource, field, true, DataSourceUpdateMode.OnPropertyChanged);
                // The value goes back as the field's own type: Mono's binding converts to no
                // nullable type (a spin's decimal to a double?).
                binding.Parse += (s, e) => e.Value = e.Value == null || e.Value is DBNull ? null
                    : Convert.ChangeType(e.Value, Nullable.GetUnderlyingType(e.DesiredType) ?? e.DesiredType);
            }
            Bind(stationTextEdit, nameof(StationDataModel.StationName));
            Bind(mineLookupEdit, nameof(StationDataModel.MineId));
            Bind(groupLookupEdit, nameof(StationDataModel.GroupId));
            Bind(levelLookupEdit, nameof(StationDataModel.LevelId));
            Bind(spinEdit1, nameof(StationDataModel.Area));
            Bind(areaUnitLookupEdit, nameof(StationDataModel.AreaUnit));
            Bind(locationEastingSpinEdit, nameof(StationDataModel.X));
            Bind(locationNorthingSpinEdit, nameof(StationDataModel.Y));
            Bind(zSpinEdit, nameof(StationDataModel.Z));
            Bind(temporaryCheckEdit, nameof(StationDataModel.Temporary));
            Bind(archivedCheckEdit, nameof(StationDataModel.Archived));
            Bind(descriptionMemoEdit, nameof(StationDataModel.Description));
            // The bearing control adds its own binding to the same BindingSource, so the Parse
            // conversion from Bind is not attached to it.
            bearingControl1.AddBinding(BindingSource, nameof(StationDataModel.HorizontalBearing));
            // The path box is set directly and is not bound, so changing it never alters ImageUrl.
            // Save compares the two to tell whether another file was chosen.
            photoPathTextEdit.Text = station.ImageUrl;
        }

        /// <summary>
        /// The photo file of a station in the image store, the name the sync also gives it.
        /// </summary>
        private static string ImageFileName(StationDataModel station) => $"station_{station.Id}.jpg";

        /// <summary>
        /// Shows the stored photo of an existing station; a photo that cannot be read leaves the
        /// picture empty.
        /// </summary>
        private async Task LoadImageAsync()
        {
            // New stations, and stations with no ImageUrl, skip the fetch and leave the picture
            // empty.
            if (ExistingEntity == null || string.IsNullOrEmpty(ExistingEntity.ImageUrl))
                return;
            try
            {
                // Asks for the photo by station id, by the file name from ImageFileName and by the
                // station's image update time, and shows the result as the picture's value.
                imagePictureEdit.EditValue = await DataAccess.GetStationImage(ExistingEntity.Id, ImageFileName(ExistingEntity), ExistingEntity.ImageUpdatedAt);
            }
            catch (Exception ex)
            {
                // Logged as a warning only; the picture keeps whatever it showed, and no error
                // reaches the user.
                Logger.Warn(ex, "The station photo could not be loaded.");
            }
        }

        /// <summary>
        /// Changes only what is displayed. The station is not touched here, and the file is read
        /// again from the path when Save runs.
        /// </summary>
        private void BrowseImageButton_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                // The filter is built from the keys of SupportedImageFormats, each prefixed with
                // "*". For example, keys ".jpg" and ".png" give "*.jpg;*.png", and the filter
                // becomes "Images (*.jpg;*.png)|*.jpg;*.png".
                var extensions = string.Join(";", DataAccess.SupportedImageFormats.Keys.Select(x => "*" + x));
                dialog.Filter = $"Images ({extensions})|{extensions}";
                // Cancelling the dialog leaves the current picture and path unchanged.
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                // The whole file is read into memory to become the picture's value.
                imagePictureEdit.EditValue = File.ReadAllBytes(dialog.FileName);
                photoPathTextEdit.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// Stores the station, then its photo when another file was chosen; the photo needs the
        /// station's id, which a new station only has once stored.
        /// </summary>
        private async void SaveButton_Click(object sender, EventArgs e)
        {
            // The list always holds exactly one station, the one the editors are bound to.
            var station = _stations[0];
            // If a required field is missing, the user sees the message, nothing is stored and the
            // form stays open.
            if (!ValidationHelper.ValidateRequiredFields(station, out var message))
            {
                ShowWarning(message);
                return;
            }
            // Flags the station as changed before the list is handed over; the check after the
            // call reads the same flag.
            station.IsModified = true;
            await DataAccess.ProcessChangesAsync(_stations);
            // A station still marked modified was not saved; the errors have been shown.
            if (station.IsModified)
                return;
            // The photo is uploaded only after the station is stored, because the upload needs the
            // station's id.
            var photoPath = photoPathTextEdit.Text;
            // The upload runs only when the path is non-empty, differs from the stored ImageUrl
            // and the file still exists. Reopening a station and saving without browsing leaves
            // the path equal to ImageUrl, so no upload happens. The photo goes up under
            // ImageFileName with the current UTC time.
            if (!string.IsNullOrEmpty(photoPath) && photoPath != station.ImageUrl && File.Exists(photoPath))
                await DataAccess.UpdateStationImageApi(station.Id, DateTime.UtcNow, File.ReadAllBytes(photoPath), ImageFileName(station));
            // The OK result is set only after the station is stored and any photo is uploaded. A
            // failed store returns earlier and leaves the dialog open.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Closes without an OK result. Edits already pushed through the bindings stay in the
        /// station object, which for an existing station is the one the caller passed.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e) => Close();

        /// <summary>
        /// Places every control at a fixed position. Each caption sits 3 px below its editor's top,
        /// for example "Station" at 15 beside the editor at 12, and rows step by 28 px. The method
        /// also attaches the three click handlers and makes Save and Cancel the form's Enter and
        /// Escape buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
            this.stationTextEdit = new DevExpress.XtraEditors.TextEdit();
            this.mineLookupEdit = new DevExpress.XtraEditors.LookUpEdit();
            this.groupLookupEdit = new DevExpress.XtraEditors.LookUpEdit();
            this.levelLookupEdit = new DevExpress.XtraEditors.LookUpEdit();
            this.spinEdit1 = new DevExpress.XtraEditors.SpinEdit();
            this.areaUnitLookupEdit = new DevExpress.XtraEditors.LookUpEdit();
            this.locationEastingSpinEdit = new DevExpress.XtraEditors.SpinEdit();
            this.locationNorthingSpinEdit = new DevExpress.XtraEditors.SpinEdit();
            this.zSpinEdit = new DevExpress.XtraEditors.SpinEdit();
            this.temporaryCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.archivedCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.descriptionMemoEdit = new DevExpress.XtraEditors.MemoEdit();
            this.bearingControl1 = new Controls.BearingControl();
            this.imagePictureEdit = new DevExpress.XtraEditors.PictureEdit();
            this.photoPathTextEdit = new DevExpress.XtraEditors.TextEdit();
            this.browseImageButton = new DevExpress.XtraEditors.SimpleButton();
            this.saveButton = new DevExpress.XtraEditors.SimpleButton();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            this.layoutControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // layoutControl1: captions on the left, the station's fields beside them, the
            // compass, photo and buttons on the right
            // 
            this.layoutControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutControl1.Name = "layoutControl1";
            foreach (var (caption, top) in new[] { ("Station", 15), ("Mine", 43), ("Group", 71), ("Level", 99), ("Area / unit", 127),
                ("Easting (X)", 155), ("Northing (Y)", 183), ("Elevation (Z)", 211), ("Description", 267) })
                this.layoutControl1.Controls.Add(new DevExpress.XtraEditors.LabelControl { Text = caption, Location = new Point(12, top) });
            this.stationTextEdit.SetBounds(110, 12, 210, 20);
            this.mineLookupEdit.SetBounds(110, 40, 210, 20);
            this.groupLookupEdit.SetBounds(110, 68, 210, 20);
            this.levelLookupEdit.SetBounds(110, 96, 210, 20);
            this.spinEdit1.SetBounds(110, 124, 90, 20);
            this.areaUnitLookupEdit.SetBounds(206, 124, 114, 20);
            this.locationEastingSpinEdit.SetBounds(110, 152, 210, 20);
            this.locationNorthingSpinEdit.SetBounds(110, 180, 210, 20);
            this.zSpinEdit.SetBounds(110, 208, 210, 20);
            this.temporaryCheckEdit.Properties.Caption = "Temporary";
            this.temporaryCheckEdit.SetBounds(110, 236, 100, 20);
            this.archivedCheckEdit.Properties.Caption = "Archived";
            this.archivedCheckEdit.SetBounds(216, 236, 100, 20);
            this.descriptionMemoEdit.SetBounds(110, 264, 210, 60);
            this.bearingControl1.Location = new Point(400, 8);
            this.bearingControl1.Name = "bearingControl1";
            this.bearingControl1.TabIndex = 1;
            this.imagePictureEdit.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.imagePictureEdit.SetBounds(340, 200, 270, 130);
            this.photoPathTextEdit.ReadOnly = true;
            this.photoPathTextEdit.SetBounds(340, 338, 180, 20);
            this.browseImageButton.Text = "Browse...";
            this.browseImageButton.SetBounds(526, 336, 84, 24);
            this.browseImageButton.Click += new System.EventHandler(this.BrowseImageButton_Click);
            this.saveButton.Text = "Save";
            this.saveButton.SetBounds(436, 382, 84, 24);
            this.saveButton.Click += new System.EventHandler(this.SaveButton_Click);
            this.cancelButton.Text = "Cancel";
            this.cancelButton.SetBounds(526, 382, 84, 24);
            this.cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            this.layoutControl1.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.stationTextEdit, this.mineLookupEdit, this.groupLookupEdit, this.levelLookupEdit, this.spinEdit1,
                this.areaUnitLookupEdit, this.locationEastingSpinEdit, this.locationNorthingSpinEdit, this.zSpinEdit,
                this.temporaryCheckEdit, this.archivedCheckEdit, this.descriptionMemoEdit, this.bearingControl1,
                this.imagePictureEdit, this.photoPathTextEdit, this.browseImageButton, this.saveButton, this.cancelButton });
            // 
            // EditStation
            // 
            this.AcceptButton = this.saveButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(624, 420);
            this.Controls.Add(this.layoutControl1);
            this.Name = "EditStation";
            this.Text = "Edit Station";
            this.layoutControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Disposes the component container only on an explicit dispose, then lets the base form
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
