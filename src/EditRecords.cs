using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ChasmCommon.Models.TrackingModels;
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
        private readonly RecordDataModel _record;
        private readonly BindingSource _selectedRecordTypesBindingSource;
        private readonly List<ReasonDataModel> _reasonsSource;
        private List<RecordTypeWithUnitDataModel> _recordTypesSource;
        private readonly List<SelectedRecordTypeDataModel> _selectedRecordTypesDataSource;
        private bool _setSampleIdVisibility;
        private bool _isDuplicated;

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
        
        public EditRecords()
            : this(new NotesDataAccess(), new VentsimNoteLookups())
        {
        }
        
        public EditRecords(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups)
            : base(notesDataAccess, ventsimNoteLookups)
        {
            this.Record = new RecordDataModel();

            InitializeComponent();

            // At this point Record is the new empty RecordDataModel, so this binding starts out
            // with no rows.
            this._selectedRecordTypesBindingSource = new BindingSource()
            {
                DataSource = Record.SelectedRecordTypes.GroupBy(r => r.TypeId).Select(r => r.FirstOrDefault()).ToList(),
            };

            // Copies the lookup reasons into a separate list, so changes here do not touch the
            // shared lookups. If VentsimNoteLookups is null, the List constructor gets null and
            // throws ArgumentNullException.
            _reasonsSource = new List<ReasonDataModel>(VentsimNoteLookups?.Reasons);

            _recordTypesSource = new List<RecordTypeWithUnitDataModel>();

            this._selectedRecordTypesDataSource = new List<SelectedRecordTypeDataModel>();
        }

        public EditRecords(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups,
            RecordDataModel record, int stationId = 0)
            : this(notesDataAccess, ventsimNoteLookups)
        {
            this._record = record;

            HideCancelButton();
            
            // A stationId of 0 or less leaves the station lookup unset.
            if (stationId > 0)
            {
                stationIdLookUpEdit.EditValue = stationId;
            }

            // Collapses entries that share a TypeId, keeping the first of each. For example, types
            // 3, 3, 5 become 3, 5. The deduplicated list replaces the record's own list, so later
            // counts see distinct types only.
            var selectedTypes = this._record.SelectedRecordTypes.GroupBy(r => r.TypeId).Select(r => r.FirstOrDefault())
                .ToList();

            _record.SelectedRecordTypes = selectedTypes;
            // Runs after the deduplication, so visibility is worked out from the distinct types.
            SetFieldVisibility();

            this.noteTypeIdLookUpEdit.EditValue = record.NoteTypeId;

            // Rebinds the grid to the deduplicated list. Until this line it showed the empty
            // record created by the chained constructor.
            this._selectedRecordTypesBindingSource.DataSource = this._record.SelectedRecordTypes;
        }

        protected override Task LoadDataAsync()
        {
            this._selectedRecordTypesDataSource?.Clear();
            // Copies the types only when there are two or more. With zero or one type, a single
            // blank entry is added instead, so the list always holds at least one row.
            if (_record?.SelectedRecordTypes?.Count > 1)
            {
                this._selectedRecordTypesDataSource?.AddRange(this._record.SelectedRecordTypes);
            }
            else
            {
                this._selectedRecordTypesDataSource?.Add(new SelectedRecordTypeDataModel());
            }
            return Task.CompletedTask;
        }

        private void SelectedRecordTypesDataSource_ListChanged(object sender, ListChangedEventArgs e)
        {
        }

        private List<int> GetSelectedRecordTypeIds()
        {
            var recordTypeIds = new List<int>();
            var appliedRecordType = this._record.SelectedRecordTypes;
            
            // An empty selection returns an empty list rather than null.
            if (appliedRecordType.Count > 0)
            {
                recordTypeIds.AddRange(appliedRecordType.Select(r => r.TypeId));
            }
            return recordTypeIds;
        }

        private void recordTypesGridView_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
           var sql = DataAccess.Value.LastStatement;
           sql +=  DataAccess.Value.LastStatement;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void SelectedRecordTypesSource_AddingNew(object sender, AddingNewEventArgs e)
        {
            
        }

        private bool IsTypeExisted(ReasonDataModel r)
        {
            // Returns true only when some selected type has TypeId 0. A null SelectedTypes list
            // gives false.
            return r.SelectedTypes?.Any(t => t.TypeId == 0) ?? false;
        }

        private bool IsTypeValidForReason(ReasonDataModel r)
        {
            var reasonId = r.Id;

            // Checks whether any reason/record-type link exists for this reason's Id.
            return DataAccess.Value.ReasonsRecordTypes.Any(rt => rt.ReasonId == reasonId);
        }

        private void gridView1_KeyDown(object sender, KeyEventArgs e)
        {
            
        }

        private void recordTypesGridView_RowDeleting(object sender, RowDeletingEventArgs e)
        {
            var type = (gridView1.GetRow(e.RowHandle) as SelectedRecordTypeDataModel)?.RecordType;
            
            // Refuses to delete the last remaining type. Setting e.Cancel keeps the row in the
            // grid.
            if (this._record.SelectedRecordTypes.Count == 1)
            {
                this.ShowErrorMessageBox("Selected Record Types must have at least 2 record types.");
                e.Cancel = true ;
                return;
            }
            // Refuses the deletion when the chosen reason has no reason/record-type links. When no
            // reason is selected, the cast gives null, nothing matches, and the deletion is
            // refused as well.
            if (!DataAccess.Value.ReasonsRecordTypes.Any(r => r.ReasonId == (int?)reasonIdLookUpEdit.EditValue))
            {
                this.ShowErrorMessageBox("Selected Record Types should have at least 2 record types.");
                e.Cancel =true;
                return;
            }

            // The user is asked to confirm only after both checks pass. Answering No cancels the
            // deletion, and Yes lets it go ahead.
            var result = MessageBox.Show($"Are sure you want to delete record type '{type?.Name}'", "Delete RecordType", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (result.Equals(DialogResult.No))
            {
                e.Cancel =true ;
            }
        }
    }
}
