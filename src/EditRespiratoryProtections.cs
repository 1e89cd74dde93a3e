using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.EditForms;
using BralaNex.FormTypes;
using BralaNex.Helpers;
using BralaNex.Model;
using BralaNex.NPoi;
using Button = System.Windows.Forms.Button;

namespace BralaNex
{
    public class EditRespiratoryProtections : VentsimNotesForm
    {
        readonly List<RespiratoryProtectionDataModel> _items;
        private IContainer components;
        private DevExpress.XtraGrid.GridControl resporatorProtectionGridControl;
        private DevExpress.XtraGrid.Views.Grid.GridView respoatorDetailsGridView;
        private SimpleButton OkBtn;
        private SimpleButton CancelBtn;

        public EditRespiratoryProtections() : this(new NotesDataAccess(), new VentsimNoteLookups())
        {
        }

        public EditRespiratoryProtections(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups) : base(notesDataAccess, ventsimNoteLookups)
        {
            _items = new List<RespiratoryProtectionDataModel>();
            FormInit();
        }

        private void FormInit()
        {
            InitializeComponent();

            respoatorDetailsGridView.InitNewRow += RespiratoryDetailsGridView_InitNewRow;
            // Ignore suppresses the grid's built-in error dialog for invalid rows; the row stays
            // focused until NoteValidator accepts it.
            respoatorDetailsGridView.InvalidRowException += delegate(object s, DevExpress.XtraGrid.Views.Base.InvalidRowExceptionEventArgs e) { e.ExceptionMode = ExceptionMode.Ignore; };
            respoatorDetailsGridView.ValidateRow += (s, e) =>
            {
                // Perform validation of row fields here.
                var current = e.Row as RespiratoryProtectionDataModel;
                var isValid = NoteValidator.CheckRowValidation(current,  e);
                e.Valid = isValid;
            };

            respoatorDetailsGridView.RowDeleting += RespiratoryDetailsGridView_RowDeleting;
            respoatorDetailsGridView.KeyDown += RespiratoryDetailsGridView_KeyDown;
        }


        protected override async Task LoadDataAsync()
        {
            // Clearing before AddRange keeps repeated loads from duplicating records.
            _items.Clear();
            var usersNotes = await _notesDataAccess.GetUsersRespiratoryProtectionNotes();
            _items.AddRange(usersNotes);

            // Setting DataSource to null first makes the grid rebind to the refilled _items list,
            // which is the same instance it was already bound to and would otherwise not be picked
            // up as a new source.
            resporatorProtectionGridControl.DataSource = null;
            resporatorProtectionGridControl.DataSource = _items;
        }


        private async Task SaveRespiratoryProtectionsAsync()
        {
            // Saves a copy of the list, so edits to _items made while the save is awaited do not
            // change the collection being saved.
            var items = new List<RespiratoryProtectionDataModel>(_items);
            await _notesDataAccess.SaveRespiratoryProtections(items);
        }


        private void RespiratoryDetailsGridView_InitNewRow(object sender, DevExpress.XtraGrid.Views.Grid.InitNewRowEventArgs e)
        {
            if (respoatorDetailsGridView.GetRow(e.RowHandle) is RespiratoryProtectionDataModel item)
            {
                // New rows are flagged as local before the user fills them in.
                item.IsLocal = 1;
            }
        }


        private async void OkBtn_Click(object sender, EventArgs e)
        {
            // Save the in-progress changes
            await SaveRespiratoryProtectionsAsync();
            // The form closes only after the save completes; if the save throws, it stays open.
            this.Close();
        }


        private void CancelBtn_Click(object sender, EventArgs e)
        {
            // Closes without saving, so grid edits are discarded.
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            resporatorProtectionGridControl = new DevExpress.XtraGrid.GridControl();
            respoatorDetailsGridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            OkBtn = new SimpleButton();
            CancelBtn = new SimpleButton();

            ((ISupportInitialize) resporatorProtectionGridControl).BeginInit();
            ((ISupportInitialize) this.respoatorDetailsGridView).BeginInit();
            this.SuspendLayout();
            // 
            // resporatorProtectionGridControl
            // 
            this.resporatorProtectionGridControl.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.resporatorProtectionGridControl.EmbeddedNavigator.Buttons.Append.Visible = false;
            this.resporatorProtectionGridControl.EmbeddedNavigator.Buttons.CancelEdit.Visible = false;
            this.resporatorProtectionGridControl.EmbeddedNavigator.Buttons.Edit.Visible = false;
            this.resporatorProtectionGridControl.EmbeddedNavigator.Buttons.EndEdit.Visible = false;
            this.resporatorProtectionGridControl.EmbeddedNavigator.Buttons.Remove.Visible = false;
            this.resporatorProtectionGridControl.EmbeddedNavigator.Buttons.NextPage.Visible = false;
            this.resporatorProtectionGridControl.EmbeddedNavigator.Buttons.PrevPage.Visible = false;
            this.resporatorProtectionGridControl.Location = new System.Drawing.Point(-1, 2);
            this.resporatorProtectionGridControl.MainView = this.respoatorDetailsGridView;
            this.resporatorProtectionGridControl.Name = "resporatorProtectionGridControl";
            this.resporatorProtectionGridControl.Size = new System.Drawing.Size(476, 156);
            this.resporatorProtectionGridControl.TabIndex = 0;
            this.resporatorProtectionGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.respoatorDetailsGridView});
            // 
            // respoatorDetailsGridView
            // 
            this.respoatorDetailsGridView.ColumnPanelRowHeight = 55;
            this.respoatorDetailsGridView.GridControl = this.resporatorProtectionGridControl;
            this.respoatorDetailsGridView.Name = "respoatorDetailsGridView";
            this.respoatorDetailsGridView.OptionsView.ColumnAutoWidth = false;
            this.respoatorDetailsGridView.OptionsView.ColumnHeaderAutoHeight = DevExpress.Utils.DefaultBoolean.True;
            this.respoatorDetailsGridView.OptionsView.ShowAutoFilterRow = true;
            this.respoatorDetailsGridView.OptionsView.ShowIndicator = false;
            // 
            // OkBtn
            // 
            OkBtn.Location = new System.Drawing.Point(248, 150);
            OkBtn.Name = "OkBtn";
            OkBtn.Size = new System.Drawing.Size(75, 23);
            OkBtn.TabIndex = 1;
            OkBtn.Text = "OK";
            OkBtn.Click += new System.EventHandler(OkBtn_Click);
            // 
            // CancelBtn
            // 
            CancelBtn.Location = new System.Drawing.Point(356, 150);
            CancelBtn.Name = "CancelBtn";
            CancelBtn.Size = new System.Drawing.Size(75, 23);
            CancelBtn.TabIndex = 2;
            CancelBtn.Text = "Cancel";
            CancelBtn.Click += new System.EventHandler(CancelBtn_Click);
            // 
            // EditRespiratoryProtections
            // 
            this.ClientSize = new System.Drawing.Size(474, 177);
            this.Controls.Add(CancelBtn);
            this.Controls.Add(OkBtn);
            this.Controls.Add(this.resporatorProtectionGridControl);
            this.Name = "EditRespiratoryProtections";
            this.Text = "Respirator Details";
            ((ISupportInitialize) resporatorProtectionGridControl).EndInit();
            ((ISupportInitialize) this.respoatorDetailsGridView).EndInit();
            this.ResumeLayout(false);
        }


        private void RespiratoryDetailsGridView_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete only acts on a focused data row (handle >= 0, so not the auto-filter or
            // new-item row) and not while a cell editor is open, where Delete must edit the cell
            // text.
            if (e.KeyCode == Keys.Delete && respoatorDetailsGridView.FocusedRowHandle >= 0 && !respoatorDetailsGridView.IsEditing)
            {
                respoatorDetailsGridView.DeleteSelectedRows();
                e.Handled = true;
            }
        }


        private void RespiratoryDetailsGridView_RowDeleting(object sender, DevExpress.Data.RowDeletingEventArgs e)
        {
        }
    }
}
