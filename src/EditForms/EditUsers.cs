/*
 * Lists users in a read-only grid and sends them to the data store through the shared data access.
 * When the form is first shown, the base form calls LoadDataAsync. That method reads users
 * locally, then fetches them again with the true flag (the progress text calls this the API
 * server), passes each fetched user to ProcessChangesAsync and binds the list on the UI thread.
 * The Save button sends every held row the same way, and "Load from Api" only rebinds a fresh
 * fetch. The record button and a grid double-click open an EditUser dialog and reload after OK.
 * Each load replaces the shared _data list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.Model;
using BralaNex.Utils;

namespace BralaNex.EditForms
{
    /// <summary>
    /// User list form built on the notes base form, which supplies the data access, lookups,
    /// validation helper and progress display.
    /// </summary>
    public class EditUsers : VentsimNotesForm
    {
        private SimpleButton btnSave;
        private SimpleButton btnLoad;
        /// <summary>
        /// The list bound to the grid. Each load replaces it, and Save walks whatever it holds at
        /// that moment.
        /// </summary>
        private List<UserDataModel> _data;

        private GridControl gridControl1;
        private GridView gridView1;
        private IContainer components;
        private SimpleButton btn_Log;
        private LabelControl labelControl1;
        private readonly RepositoryItemButtonEdit _btn = new RepositoryItemButtonEdit();

        #region Constructors
        /// <summary>
        /// Default wiring uses the shared data access and a new lookups instance. The other
        /// constructor lets callers supply both.
        /// </summary>
        public EditUsers() : this(VentsimNote.GetNotesDataAccess(), new VentsimNoteLookups())
        {
        }

        /// <summary>
        /// The base constructor runs first, so its data access, validation helper and hidden base
        /// controls exist before this form adds its own controls.
        /// </summary>
        public EditUsers(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups)
            : base(notesDataAccess, ventsimNoteLookups)
        {
            InitializeComponentManual();
        }
        /// <summary>
        /// Builds the controls by hand between SuspendLayout and ResumeLayout, so layout is
        /// computed once at the end.
        /// </summary>
        private void InitializeComponentManual()
        {
            this.btnSave = new DevExpress.XtraEditors.SimpleButton();
            this.btnLoad = new DevExpress.XtraEditors.SimpleButton();
            this.btn_Log = new DevExpress.XtraEditors.SimpleButton();
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.SuspendLayout();
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(6, 584);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 39);
            this.btnSave.TabIndex = 1;
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnLoad
            // 
            this.btnLoad.Location = new System.Drawing.Point(864, 584);
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Size = new System.Drawing.Size(152, 39);
            this.btnLoad.TabIndex = 2;
            this.btnLoad.Text = "Load from Api";
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
            // 
            // btn_Log
            // 
            this.btn_Log.Location = new System.Drawing.Point(182, 584);
            this.btn_Log.Name = "btn_Log";
            this.btn_Log.Size = new System.Drawing.Size(431, 39);
            this.btn_Log.TabIndex = 3;
            this.btn_Log.Text = "Record User Metadata";
            this.btn_Log.Click += new System.EventHandler(this.btn_Log_Click);
            // 
            // gridControl1
            // 
            this.gridControl1.Location = new System.Drawing.Point(6, 36);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(1010, 542);
            this.gridControl1.TabIndex = 11;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // Double-click is handled on the grid control rather than the view, and it works even
            // though the view is read-only.
            this.gridControl1.DoubleClick += new System.EventHandler(this.gridControl1_DoubleClick);
            // 
            // gridView1
            // 
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            // Cells cannot be edited in place; changes go through the EditUser dialog instead.
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsView.ShowAutoFilterRow = true;
            this.gridView1.InvalidRowException += this.gridView1_InvalidRowException;
            this.gridView1.ValidateRow += this.gridView1_ValidateRow;
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(12, 12);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(203, 18);
            this.labelControl1.TabIndex = 12;
            this.labelControl1.Text = "Team member roles and logins";
            // 
            // EditUsers
            // 
            this.ClientSize = new System.Drawing.Size(1022, 629);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.btn_Log);
            this.Controls.Add(this.btnLoad);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.gridControl1);
            this.Name = "EditUsers";
            this.Text = "Edit Users";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region Event Handlers
        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Calls the base Dispose last, so the base form can release its own container and progress
        /// controller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Utility Methods
        /// <summary>
        /// Reports every row as fully editable and deletable. The base constructor hands this
        /// method to the validation helper as a delegate, and virtual dispatch makes that delegate
        /// call this override.
        /// </summary>
        protected override bool CanFullEditDeleteRow(TrackChangeProperties row)
        {
            return true;
        }

        /// <summary>
        /// Runs two fetches and binds the grid in the finally block. The grid is therefore bound
        /// even when a step throws; in that case it shows whatever _data held when the failure
        /// happened.
        /// </summary>
        protected override async Task LoadDataAsync()
        {
            ShowProgress("Loading Users", "Fetching users from local Database...\nPlease wait.");
            try
            {
                // A null local result becomes an empty list, so the finally block never binds null
                // from this step. If the second fetch throws, this local list is what gets bound.
                _data = await DataAccess.GetAllUsers();
                if (_data == null)
                {
                    _data = new List<UserDataModel>();
                    
                }

                CloseProgress();
                ShowProgress("Loading Users", "Fetching users from the API server...\nPlease wait.");
                await Task.Delay(10);
                // Replaces the local list with the fetched one. The progress display is reopened
                // first, so the user sees which fetch is running.
                _data = await DataAccess.GetAllUsers(true);
                foreach (var item in _data)
                {
                    // Each user is sent as its own one-item list and awaited in turn. A throw
                    // stops the remaining users and falls through to the finally block.
                    await DataAccess.ProcessChangesAsync(new List<UserDataModel> { item });
                }

                CloseProgress();
            }
            finally
            {
                // A load step that throws closes the progress too
                CloseProgress();
                // The continuation may run off the UI thread, so binding is posted with
                // BeginInvoke. In that case the binding can finish after this method has returned.
                if (gridControl1.InvokeRequired)
                {
                    gridControl1.BeginInvoke(new Action(() =>
                    {
                        gridControl1.DataSource = _data;
                        try
                        {
                            // A failed forced initialization is swallowed so that formatting and
                            // validation setup still run.
                            gridControl1.ForceInitialize();
                        }
                        catch
                        {
                        }

                        // Formatting runs after every bind. SetFormatting attaches its cell
                        // handlers only while the grid has no tooltip controller.
                        SetFormatting();
                        // Called after DataSource is set, because it initializes against the newly
                        // bound rows.
                        ValidationHelper.InitializeAfterBinding();
                    }));
                }
                else
                {
                    gridControl1.DataSource = _data;
                    try
                    {
                        gridControl1.ForceInitialize();
                    }
                    catch
                    {
                    }

                    SetFormatting();
                    ValidationHelper.InitializeAfterBinding();
                }
            }
            
        }

        /// <summary>
        /// Rebinds freshly fetched rows only. Unlike LoadDataAsync, it does not send them through
        /// ProcessChangesAsync or reapply formatting and validation setup. Because it is awaited
        /// from a click handler, it resumes on the UI thread and sets DataSource directly.
        /// </summary>
        private async Task LoadApiUsers()
        {
            ShowProgress("Loading Users", "Fetching users...\nPlease wait.");
            try
            {
                _data = await DataAccess.GetAllUsers(true);
                gridControl1.DataSource = _data;
            }
            finally
            {
                CloseProgress();
            }

           
        }
        /// <summary>
        /// Any exception from the load escapes this async void handler after the progress display
        /// has been closed.
        /// </summary>
        private async void btnLoad_Click(object sender, EventArgs e)
        {
            await LoadApiUsers();

           
        }
        private void gridView1_InvalidRowException(object sender, DevExpress.XtraGrid.Views.Base.InvalidRowExceptionEventArgs e)
        {
            // Ignore stops the grid from raising its own error message for a row that failed
            // ValidateRow.
            e.ExceptionMode = ExceptionMode.Ignore;
        }
        private void gridView1_ValidateRow(object sender, DevExpress.XtraGrid.Views.Base.ValidateRowEventArgs e)
        {
            // The helper checks the whole view rather than only the row in the event args. Any
            // failure gives one generic error text.
            bool isValid = ValidationHelper.ValidateGridRow(gridView1);
            
            if (!isValid)
            {
                e.Valid = false;
                e.ErrorText = "One or more cells contain invalid values";
            }
        }
        private async void btnSave_Click(object sender, EventArgs e)
        {
            await SaveData();

           

        }
        /// <summary>
        /// Sends each held row to the data store one at a time, then confirms. If _data is null it
        /// becomes empty, and the success box still appears. The first row that throws stops the
        /// rest; the finally block closes the progress display, and no success box is shown.
        /// </summary>
        private async Task SaveData()
        {
            ShowProgress("Saving...", "Saving Notes...\nPlease wait.", 100);
            try
            {
                if (_data == null)
                    _data = new List<UserDataModel>();
                foreach (var i in _data)
                {
                    await DataAccess.ProcessChangesAsync(new List<UserDataModel> { i });
                }

                CloseProgress();
                MessageBox.Show("Save Successful", "User Save", MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            finally
            {
                CloseProgress();
            }
        }
        #endregion

        /// <summary>
        /// Records a new user through the dialog. The using declaration disposes the dialog only at
        /// the end of the method, after the save and the full reload.
        /// </summary>
        private async void btn_Log_Click(object sender, EventArgs e)
        {
            using EditUser newForm = new EditUser(DataAccess, Lookups);
            var result = newForm.ShowDialog();

            if (result == DialogResult.OK)
            {
                var finalData = newForm.ResultDataModel;
                // The dialog's result is sent as a one-item list. The reload then fetches and
                // processes every user again.
                await DataAccess.ProcessChangesAsync(new List<UserDataModel> { finalData });

                await LoadDataAsync();
            }

        }

        /// <summary>
        /// Opens the double-clicked user in the dialog; a saved change reloads the list.
        /// </summary>
        private async void gridControl1_DoubleClick(object sender, EventArgs e)
        {
            // Returns when no row is focused or the focused row is not a user.
            if (gridView1.GetFocusedRow() is not UserDataModel user)
                return;
            // Unlike the record button, this path does not send ResultDataModel itself; it only
            // reloads.
            if (new EditUser(DataAccess, Lookups, user).ShowDialog() == DialogResult.OK)
                await LoadDataAsync();
        }
    }

}
