/*
 * A dialog that creates or edits one record: its station, date and time, reason, activity, site
 * status, respiratory protection, personnel count, comments, and a grid of record-type
 * measurements. The constructors bind the grid to the record's list of selected record types. The
 * record overload takes over a given record, keeps one entry per record type and rebinds the grid.
 * LoadDataAsync fills the lookups, copies the record into the editors, and only then attaches the
 * handlers that add types for a chosen reason and re-run the duplicate check. Saving copies the
 * editors back into the record and sends it through DataAccess. Deleting a saved measurement only
 * marks it deleted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Layout;
using DevExpress.XtraLayout;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.EditForms;
using BralaNex.Model;

namespace BralaNex
{
    public partial class EditRecords : VentsimNotesForm
    {
        /// <summary>
        /// The record being edited. The record constructor replaces the empty one built by the
        /// chained constructor, and then replaces its SelectedRecordTypes list as well.
        /// </summary>
        private readonly RecordDataModel _record;
        /// <summary>
        /// Feeds the grid. It is created once, and the record constructor later points it at the
        /// record's new list, so its ListChanged and AddingNew handlers stay attached.
        /// </summary>
        private readonly BindingSource _selectedRecordTypesBindingSource;
        /// <summary>
        /// A copy of the reasons taken at construction. It serves the reason lookup, the
        /// reason-change handler and the delete check.
        /// </summary>
        private readonly List<ReasonDataModel> _reasonsSource;
        /// <summary>
        /// Empty until LoadDataAsync replaces it with the loaded types. Any unit lookup made before
        /// then finds nothing and gives a null unit.
        /// </summary>
        private List<RecordTypeWithUnitDataModel> _recordTypesSource;
        private readonly List<SelectedRecordTypeDataModel> _selectedRecordTypesDataSource;
        private bool _setSampleIdVisibility;
        /// <summary>
        /// Set by CheckDuplicateAsync and read by the save, which re-runs the check first so the
        /// flag matches the current station and time.
        /// </summary>
        private bool _isDuplicated;

        /// <summary>
        /// Designer controls. From their use below: simpleButton2 is the cancel button;
        /// lookUpEdit1, lookUpEdit2 and lookUpEdit3 hold activity, site status and respiratory
        /// protection; spinEdit1 holds personnel present, memoEdit1 comments and timeEdit1 the
        /// record date.
        /// </summary>
        private IContainer components;
        private GridControl gridControl1;
        private GridView gridView1;
        private SimpleButton simpleButton1;
        private SimpleButton simpleButton2;
        private LayoutControl layoutControl1;
        private LookUpEdit stationIdLookUpEdit;
        private LookUpEdit noteTypeIdLookUpEdit;
        private LookUpEdit reasonIdLookUpEdit;
        private SimpleButton simpleButton3;
        private LayoutControlItem layoutControlItem1;
        private LayoutControlGroup Root;
        private LayoutControlItem layoutControlItem2;
        private LayoutControlItem layoutControlItem3;
        private LayoutControlItem layoutControlItem4;
        private LayoutControlItem layoutControlItem5;
        private LayoutControlItem layoutControlItem6;
        private EmptySpaceItem emptySpaceItem1;
        private EmptySpaceItem emptySpaceItem2;
        private EmptySpaceItem emptySpaceItem3;
        private EmptySpaceItem emptySpaceItem4;
        private CheckEdit checkEdit1;
        private LayoutControlItem layoutControlItem7;
        private LayoutControlItem layoutControlItem8;
        private LayoutControlItem layoutControlItem9;
        private LayoutControlItem layoutControlItem10;
        private LayoutControlItem layoutControlItem11;
        private TextEdit textEdit1;
        private EmptySpaceItem emptySpaceItem5;
        private LookUpEdit lookUpEdit1;
        private LayoutControlItem layoutControlItem12;
        private LookUpEdit lookUpEdit2;
        private LayoutControlItem layoutControlItem13;
        private LookUpEdit lookUpEdit3;
        private LayoutControlItem layoutControlItem14;
        private MemoEdit memoEdit1;
        private SpinEdit spinEdit1;
        private LayoutControlItem layoutControlItem15;
        private LayoutControlItem layoutControlItem16;
        private EmptySpaceItem emptySpaceItem6;
        private EmptySpaceItem emptySpaceItem7;
        private EmptySpaceItem emptySpaceItem8;
        private EmptySpaceItem emptySpaceItem9;
        private TimeEdit timeEdit1;
        private SimpleButton simpleButton4;
        private LayoutControlItem layoutControlItem17;
        private SimpleButton simpleButton5;
        private LayoutControlItem layoutControlItem18;
        
        /// <summary>
        /// Builds its own NotesDataAccess and VentsimNoteLookups and passes them on.
        /// </summary>
        public EditRecords()
            : this(new NotesDataAccess(), new VentsimNoteLookups())
        {
        }
        
        public EditRecords(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups)
            : base(notesDataAccess, ventsimNoteLookups)
        {
            // The record is created before InitializeComponent. The binding source comes after it,
            // because it is attached to gridControl1, which InitializeComponent creates.
            this._record = new RecordDataModel { SelectedRecordTypes = new BindingList<SelectedRecordTypeDataModel>() };

            InitializeComponent();

            // At this point the record is the new empty RecordDataModel, so this binding starts out
            // with no rows.
            this._selectedRecordTypesBindingSource = new BindingSource()
            {
                DataSource = _record.SelectedRecordTypes,
            };
            // Both handlers are attached before the grid is bound, so rows the grid adds get a
            // RecordId and change the grid's visibility.
            this._selectedRecordTypesBindingSource.ListChanged += SelectedRecordTypesDataSource_ListChanged;
            this._selectedRecordTypesBindingSource.AddingNew += SelectedRecordTypesSource_AddingNew;
            this.gridControl1.DataSource = this._selectedRecordTypesBindingSource;

            // A new List copies the reasons, so the form works on its own list.
            _reasonsSource = new List<ReasonDataModel>(Lookups?.Reasons);

            _recordTypesSource = new List<RecordTypeWithUnitDataModel>();

            this._selectedRecordTypesDataSource = new List<SelectedRecordTypeDataModel>();
        }

        public EditRecords(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups,
            RecordDataModel record, int stationId = 0)
            : this(notesDataAccess, ventsimNoteLookups)
        {
            // From here until the binding source is rebound, the grid still shows the empty list
            // of the record the chained constructor made.
            this._record = record;

            // Both Edit and New use this constructor, so neither of them shows the cancel button.
            HideCancelButton();
            
            // A stationId of 0 leaves the station lookup unset (ids made offline are negative).
            if (stationId != 0)
            {
                // No EditValueChanged handler is attached yet, so this does not start a duplicate
                // check. LoadDataAsync overwrites this value only when the record's own StationId
                // is non-zero, which keeps the station New passes in.
                stationIdLookUpEdit.EditValue = stationId;
            }

            // Keeps the first entry for each RecordTypeId, in first-seen order. For example, type
            // ids [3, 5, 3] become the first 3 and the 5.
            var selectedTypes = this._record.SelectedRecordTypes.GroupBy(r => r.RecordTypeId).Select(r => r.FirstOrDefault())
                .ToList();

            // A new BindingList replaces the record's list, so edits go into this list and not
            // into the original one.
            _record.SelectedRecordTypes = new BindingList<SelectedRecordTypeDataModel>(selectedTypes);
            SetFieldVisibility();

            // Rebinds to the new list, and the ListChanged and AddingNew handlers move with the
            // binding source.
            this._selectedRecordTypesBindingSource.DataSource = this._record.SelectedRecordTypes;
        }

        protected override async Task LoadDataAsync()
        {
            // Cleared before the refill, so loading the data again does not pile up entries.
            this._selectedRecordTypesDataSource?.Clear();
            // Copies the types when there are any. With no type, a single blank entry is added
            // instead, so the list always holds at least one row.
            if (_record?.SelectedRecordTypes?.Count > 0)
            {
                this._selectedRecordTypesDataSource?.AddRange(this._record.SelectedRecordTypes);
            }
            else
            {
                this._selectedRecordTypesDataSource?.Add(new SelectedRecordTypeDataModel());
            }

            // The types are loaded before the column editor is built. The editor then shows each
            // type's Name while storing its Id, and unit lookups use this list from here on.
            _recordTypesSource = await DataAccess.GetAllRecordTypesWithUnits();
            var recordTypeColumn = gridView1.Columns[nameof(SelectedRecordTypeDataModel.RecordTypeId)];
            recordTypeColumn.Caption = "Record Type";
            recordTypeColumn.ColumnEdit = new RepositoryItemLookUpEdit
            {
                DataSource = _recordTypesSource,
                ValueMember = nameof(RecordTypeWithUnitDataModel.Id),
                DisplayMember = nameof(RecordTypeWithUnitDataModel.Name),
            };
            // Station is stored by Id and shown by StationName. Reasons come from the cached copy,
            // not from DataAccess.
            await Lookups.PrepareLookup(DataAccess.GetAllStations, stationIdLookUpEdit, "Id", "StationName");
            await Lookups.PrepareLookup(_ => Task.FromResult(_reasonsSource), reasonIdLookUpEdit, "Id", "Name");
            // Activity, site status and respiratory protection use the name as both value and
            // display, so the record stores the text itself.
            await Lookups.PrepareLookup(DataAccess.GetAllActivities, lookUpEdit1, "Name", "Name");
            await Lookups.PrepareLookup(DataAccess.GetAllSiteStatuses, lookUpEdit2, "Status", "Status");
            await Lookups.PrepareLookup(DataAccess.GetAllRespiratoryProtections, lookUpEdit3, "Name", "Name");

            // A StationId of 0 leaves whatever the constructor put in the station editor.
            if (_record.StationId != 0)
            {
                stationIdLookUpEdit.EditValue = _record.StationId;
            }
            reasonIdLookUpEdit.EditValue = _record.ReasonId;
            // A record with no date opens at the current time.
            timeEdit1.EditValue = _record.RecordDate ?? DateTime.Now;
            lookUpEdit1.EditValue = _record.Activity;
            lookUpEdit2.EditValue = _record.SiteStatus;
            lookUpEdit3.EditValue = _record.RespiratoryProtection;
            spinEdit1.EditValue = _record.PersonnelPresent;
            memoEdit1.Text = _record.Comments;

            // Attached once the editors show the record, so loading it neither adds record types
            // nor runs the duplicate check more than once.
            reasonIdLookUpEdit.EditValueChanged += ReasonIdLookUpEdit_EditValueChanged;
            // These two handlers are lambdas, so they cannot be detached later.
            stationIdLookUpEdit.EditValueChanged += async (s, e) => await CheckDuplicateAsync();
            timeEdit1.EditValueChanged += async (s, e) => await CheckDuplicateAsync();

            SetFormatting();
            // After the changed-cell marking SetFormatting attaches, so a deleted measurement stays
            // greyed and struck through.
            gridView1.RowCellStyle += recordTypesGridView_RowCellStyle;
            // Shows or hides the grid for the types loaded, then checks the loaded station and
            // time once.
            SetFieldVisibility();
            await CheckDuplicateAsync();
        }

        /// <summary>
        /// Rows added or removed change which fields are shown.
        /// </summary>
        private void SelectedRecordTypesDataSource_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Only adds and removes change the row count. Edits to a row, such as a new Unit, are
            // ignored here.
            if (e.ListChangedType == ListChangedType.ItemAdded || e.ListChangedType == ListChangedType.ItemDeleted)
            {
                SetFieldVisibility();
            }
        }

        /// <summary>
        /// An edited measurement is marked modified, so the save sends it; choosing another record
        /// type shows that type's unit.
        /// </summary>
        private void gridView1_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            // The "is" pattern is false for null, so a handle with no row is skipped.
            if (!(gridView1.GetRow(e.RowHandle) is SelectedRecordTypeDataModel row))
                return;
            row.IsModified = true;
            if (e.Column.FieldName == nameof(SelectedRecordTypeDataModel.RecordTypeId))
            {
                // If no loaded type matches the id, Unit becomes null.
                row.Unit = _recordTypesSource.FirstOrDefault(t => t.Id == row.RecordTypeId)?.Unit;
            }
        }

        /// <summary>
        /// Adds a row for each record type the chosen reason asks for that the record does not hold
        /// yet.
        /// </summary>
        private void ReasonIdLookUpEdit_EditValueChanged(object sender, EventArgs e)
        {
            // A non-int or empty EditValue becomes null and matches no reason, so nothing is
            // added.
            var reason = _reasonsSource.FirstOrDefault(r => r.Id == (reasonIdLookUpEdit.EditValue as int?));
            // A reason counts only when its RecordTypes list has a link whose ReasonId equals the
            // reason's own Id. A reason with a null or empty list adds nothing.
            if (reason == null || !IsTypeValidForReason(reason))
                return;
            // Ids of every row are taken, including rows marked deleted, so choosing a reason does
            // not add back a type the user has marked for deletion.
            var selectedTypeIds = GetSelectedRecordTypeIds();
            foreach (var link in reason.RecordTypes.Where(rt => !selectedTypeIds.Contains(rt.RecordTypeId)))
            {
                // Each Add raises ItemAdded, which makes the grid visible once the first row
                // exists.
                _selectedRecordTypesBindingSource.Add(new SelectedRecordTypeDataModel
                {
                    RecordTypeId = link.RecordTypeId,
                    Unit = _recordTypesSource.FirstOrDefault(t => t.Id == link.RecordTypeId)?.Unit,
                });
            }
        }

        /// <summary>
        /// The date and time the editor shows, to the minute.
        /// </summary>
        private DateTime GetRecordDate()
        {
            // This cast needs a DateTime in the editor, which LoadDataAsync sets before any caller
            // runs.
            var date = (DateTime)timeEdit1.EditValue;
            // Drops seconds and fractions: 14:37:52.5 becomes 14:37:00.
            return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0);
        }

        /// <summary>
        /// Flags the record, and warns on the status line, when another record of the same station
        /// has the same date and time.
        /// </summary>
        private async Task CheckDuplicateAsync()
        {
            var date = GetRecordDate();
            // The query spans the whole minute. For 14:37:00 it runs from 14:37:00 to
            // 14:37:59.9999999, one tick short of the next minute.
            var records = await DataAccess.GetRecordDuplicateCheckData(new DuplicateCheckParameters { StartDate = date, EndDate = date.AddMinutes(1).AddTicks(-1) });
            // The record's own Id is excluded, so an edited record does not match itself. The
            // station is taken from the editor, not from the record.
            _isDuplicated = records.Any(r => r.Id != _record.Id && r.StationId == (stationIdLookUpEdit.EditValue as int?));
            if (_isDuplicated)
                SetStatus("A record of this station at this date and time already exists.", Color.Red, true);
            else
                ClearStatus();
        }

        private async void SaveButton_Click(object sender, EventArgs e)
        {
            // Commits any cell still being edited, so its CellValueChanged runs and the row is
            // marked modified before the save.
            gridView1.CloseEditor();
            // A save without a station stops here, before any query.
            if (!(stationIdLookUpEdit.EditValue is int stationId))
            {
                ShowError("Choose the station of the record.");
                return;
            }
            await CheckDuplicateAsync();
            // Any answer other than Yes leaves the form open and unsaved.
            if (_isDuplicated && XtraMessageBox.Show(this, "A record of this station at this date and time already exists. Save this one as well?",
                    Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                return;

            _record.StationId = stationId;
            _record.RecordDate = GetRecordDate();
            _record.ReasonId = reasonIdLookUpEdit.EditValue as int?;
            _record.Activity = lookUpEdit1.EditValue as string;
            _record.SiteStatus = lookUpEdit2.EditValue as string;
            _record.RespiratoryProtection = lookUpEdit3.EditValue as string;
            // The cast to int drops the decimal part of the spin value.
            _record.PersonnelPresent = (int)spinEdit1.Value;
            _record.Comments = memoEdit1.Text;
            // Only a new record takes the current user as its recorder. An edited record keeps the
            // recorder it already has.
            if (_record.IsNew)
                _record.RecordedById = DataAccess.UserId;
            // The record is marked modified on every save, whether or not a field changed.
            _record.IsModified = true;

            ShowProgress("Saving...");
            try
            {
                // The record and its selected types go in a single-item list.
                await DataAccess.ProcessChangesAsync(new List<RecordDataModel> { _record });
                // The dialog closes with OK only on success. After a failure the error is shown
                // and the form stays open with the entered values.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                ShowError("The record could not be saved: " + ex.Message, ex);
            }
            finally
            {
                CloseProgress();
            }
        }

        /// <summary>
        /// Opens a record for editing; OK when it was saved.
        /// </summary>
        public static DialogResult Edit(INotesDataAccess dataAccess, VentsimNoteLookups lookups, RecordDataModel record)
        {
            // The form is disposed after ShowDialog returns, so the caller gets only the result.
            using (var form = new EditRecords(dataAccess, lookups, record))
                return form.ShowDialog();
        }

        /// <summary>
        /// Opens a new record of the station of the record given; OK when it was saved.
        /// </summary>
        public static DialogResult New(INotesDataAccess dataAccess, VentsimNoteLookups lookups, RecordDataModel record)
        {
            // Only the given record's StationId is used. Its types and other fields are not copied
            // into the new record.
            var newRecord = new RecordDataModel { SelectedRecordTypes = new BindingList<SelectedRecordTypeDataModel>() };
            using (var form = new EditRecords(dataAccess, lookups, newRecord, record.StationId))
                return form.ShowDialog();
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void HideCancelButton()
        {
            simpleButton2.Visible = false;
        }

        /// <summary>
        /// The record types grid is shown once the record has record types to fill in.
        /// </summary>
        private void SetFieldVisibility()
        {
            // The count includes rows marked deleted, so marking a row deleted does not hide the
            // grid.
            gridControl1.Visible = _record.SelectedRecordTypes.Count > 0;
        }

        /// <summary>
        /// Returns the type id of every row, marked deleted or not, and an empty list when there
        /// are none.
        /// </summary>
        private List<int> GetSelectedRecordTypeIds()
        {
            var recordTypeIds = new List<int>();
            var appliedRecordType = this._record.SelectedRecordTypes;
            
            if (appliedRecordType.Count > 0)
            {
                recordTypeIds.AddRange(appliedRecordType.Select(r => r.RecordTypeId));
            }
            return recordTypeIds;
        }

        /// <summary>
        /// A measurement marked for deletion is struck through and greyed until the record is saved.
        /// </summary>
        private void recordTypesGridView_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            // The "as" cast and the null check make rows of other types, or no row, keep the
            // normal style.
            if ((gridView1.GetRow(e.RowHandle) as SelectedRecordTypeDataModel)?.IsDeleted == true)
            {
                // Takes the appearance font, or the form's font when there is none, and sets
                // Strikeout as its only style.
                e.Appearance.Font = new Font(e.Appearance.Font ?? Font, FontStyle.Strikeout);
                e.Appearance.ForeColor = SystemColors.GrayText;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void SelectedRecordTypesSource_AddingNew(object sender, AddingNewEventArgs e)
        {
            // Rows created through AddNew, such as the grid's new-item row, are tied to this
            // record's Id.
            e.NewObject = new SelectedRecordTypeDataModel { RecordId = _record.Id };
        }

        private bool IsTypeExisted(ReasonDataModel r)
        {
            // Returns true only when some linked type has RecordTypeId 0. A null RecordTypes list
            // gives false.
            return r.RecordTypes?.Any(t => t.RecordTypeId == 0) ?? false;
        }

        private bool IsTypeValidForReason(ReasonDataModel r)
        {
            var reasonId = r.Id;

            // True only when some link points back to this reason's own Id. A null RecordTypes
            // list gives false.
            return r.RecordTypes?.Any(rt => rt.ReasonId == reasonId) ?? false;
        }

        private void gridView1_KeyDown(object sender, KeyEventArgs e)
        {
            // Each selected row goes through RowDeleting, so the checks and the confirmation apply
            // to every one.
            if (e.KeyCode == Keys.Delete)
            {
                gridView1.DeleteSelectedRows();
            }
        }

        private void recordTypesGridView_RowDeleting(object sender, RowDeletingEventArgs e)
        {
            var row = gridView1.GetRow(e.RowHandle) as SelectedRecordTypeDataModel;
            // The type is looked up only for its name in the prompt. A missing row or type shows
            // an empty name.
            var type = _recordTypesSource.FirstOrDefault(t => t.Id == row?.RecordTypeId);
            
            // Only rows not marked deleted are counted, so the last live measurement cannot be
            // removed.
            if (this._record.SelectedRecordTypes.Count(t => !t.IsDeleted) == 1)
            {
                this.ShowError("Selected Record Types must have at least 2 record types.");
                e.Cancel = true;
                return;
            }
            // Blocks the deletion when no reason is chosen, or when the chosen reason has no
            // linked record types.
            if (!(_reasonsSource.FirstOrDefault(r => r.Id == (int?)reasonIdLookUpEdit.EditValue)?.RecordTypes?.Any() ?? false))
            {
                this.ShowError("Selected Record Types should have at least 2 record types.");
                e.Cancel = true;
                return;
            }

            // The user is asked to confirm only after both checks pass. Answering No cancels the
            // deletion, and Yes lets it go ahead: a saved measurement stays in the list marked
            // deleted, so the save removes it.
            var result = MessageBox.Show($"Are sure you want to delete record type '{type?.Name}'", "Delete RecordType", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (result.Equals(DialogResult.No))
            {
                e.Cancel = true;
            }
            else if (row?.IsNew == false)
            {
                row.IsDeleted = true;
                e.Cancel = true;
                // Redraws the grid so RowCellStyle strikes out the row just marked deleted.
                gridView1.RefreshData();
            }
        }
    }
}
