using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using ventsim_objects;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.EditForms;
using BralaNex.Model;
using BralaNex.Services;

namespace BralaNex
{
    /// <summary>
    /// Form for editing Mines
    /// </summary>
    public class EditMines : VentsimNotesForm
    {
        /// <summary>
        /// Loaded rows kept apart from the grid copies, so a save can compare them and find which
        /// mines were deleted.
        /// </summary>
        private readonly List<MineDataModel> _originalMines = new List<MineDataModel>();
        private IContainer components;
        private GridControl gridMines;
        private GridView gridView;
        private SimpleButton btnSaveLocal;
        private SimpleButton btnSaveVentsim;
        private ImageCollection imageCollection;

        /// <summary>
        /// Default constructor
        /// </summary>
        public EditMines()
        {
            InitializeComponent();
            SetupUI();
        }

        /// <summary>
        /// Constructor with dependency injection
        /// </summary>
        /// <param name="notesDataAccess">Data access for Ventsim files and field values</param>
        /// <param name="ventsimNoteLookups">Lookup data for controls</param>
        public EditMines(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups) : base(notesDataAccess, ventsimNoteLookups)
        {
            InitializeComponent();
            SetupUI();
        }

        /// <summary>
        /// Sets up the user interface, the grid and the event handlers
        /// </summary>
        private void SetupUI()
        {
            // Set form properties
            Text = "Edit Mines";
            StartPosition = FormStartPosition.CenterScreen;
            
            // Configure grid view
            gridMines.ViewCollection.Clear();
            // A fresh view replaces the designer one after the collection is cleared, and it
            // becomes both the main view and the only entry in the view collection.
            gridView = new GridView();
            gridMines.MainView = gridView;
            gridMines.ViewCollection.Add(gridView);
            
            // Configure grid view properties
            gridView.OptionsBehavior.EditingMode = DevExpress.XtraGrid.Views.Grid.GridEditingMode.Default;
            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsView.ColumnAutoWidth = false;
            // New rows are added from the row shown at the bottom of the grid. Their first cell
            // gets focus so typing starts in the leftmost column.
            gridView.InitNewRow += gridView_InitNewRow;
            // Handle row deletion events
            gridView.RowDeleting += gridView_RowDeleting;
            
            // Allow adding, editing, deleting
            gridView.OptionsBehavior.Editable = true;
            gridView.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;

            // Form events
            Shown += EditMines_Shown;
            Load += EditMines_Load;
            
            // Grid events
            gridView.InvalidRowException += (s, e) => { e.ExceptionMode = DevExpress.XtraEditors.Repository.ExceptionMode.Ignore; };
            gridView.ValidateRow += (s, e) => { e.Valid = true; };
            
            // Preview mode event handler - check value from row data prior to edit
            gridView.ShowingEditor += gridView_ShowingEditor;
            
            // Local save button event handler
            btnSaveLocal.Click += btnSaveLocal_Click;
            
            // Ventsim save button event handler
            btnSaveVentsim.Click += btnSaveVentsim_Click;
            
            // Tab order events for controls to allow cell navigation within the grid
            gridMines.PreviewKeyDown += PositionControl_PreviewKeyDown;

            // Enter key press handler to move to next cell in grid
            gridMines.KeyDown += gridMines_KeyDown;
            
            // Set up collapsible panel event
            collapsiblePanel.ExpandedChanged += collapsiblePanel_ExpandedChanged;
        }
        
        /// <summary>
        /// Handles Enter key press in the grid to move to next cell
        /// </summary>
        private void gridMines_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter is marked handled after moving, so the grid does no default Enter handling of
            // its own.
            if (e.KeyCode == Keys.Enter)
            {
                // Move to the next cell
                MoveToNextCell();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Focuses the first visible column of a new row
        /// </summary>
        private void gridView_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            // A grid bound to no columns has no first column, so focus is left unchanged.
            if (gridView.VisibleColumns.Count > 0)
            {
                gridView.FocusedColumn = gridView.VisibleColumns[0];
            }
        }

        /// <summary>
        /// Handles the Shown event of the form
        /// </summary>
        private void EditMines_Shown(object sender, EventArgs e)
        {
            // The push button starts disabled in the designer. It is turned on here only when a
            // note is already selected, or after a local save.
            if (SelectedNote != null)
            {
                // Database and grid are already loaded in LoadDataAsync
                // Just enable the load button
                if (btnSaveVentsim != null)
                    btnSaveVentsim.Enabled = true;
            }
        }

        /// <summary>
        /// Handles the Load event of the form. This is fired when the form is first shown.
        /// </summary>
        private async void EditMines_Load(object sender, EventArgs e)
        {
            // The async void handler awaits the load. Its own try/catch shows errors in a message
            // box, so none escape the handler.
            await LoadDataAsync();
        }

        /// <summary>
        /// Loads the form data
        /// </summary>
        protected override async Task LoadDataAsync()
        {
            try
            {
                // The list from data access is extended in place with the session mines. If a
                // session mine is also returned by data access, it appears twice.
                var allMines = await DataAccess.GetAllMinesAsync();
                // append cached new mines
                allMines.AddRange(_session.Session.Mines);

                // Keep the loaded mines for identifying deleted records
                _originalMines.Clear();
                // Holds the same object references as the data access and session lists, not
                // copies.
                _originalMines.AddRange(allMines);

                // Deep copy for editing in the grid
                var minesCopy = new List<MineDataModel>();
                foreach (var mine in allMines)
                {
                    // Grid edits change only these copies. The originals stay as loaded until the
                    // next save or load.
                    minesCopy.Add(new MineDataModel(
                        mine.id, mine.name, mine.Description, mine.ResourceChargeDescription,
                        mine.ownerid, mine.ReportRoyaltyOpt, mine.ReportPerformanceOpt, mine.cvTemp,
                        mine.cvHum, mine.rockSg, mine.oreSg, mine.airSg, mine.waterSg, mine.cmForCFM, mine.staticFan,
                        mine.codeMarker, mine.rectFlag));
                }
                
                // Load into the grid
                gridMines.DataSource = minesCopy;
                // RefreshData makes the view read the list again after the data source is swapped.
                gridView.RefreshData();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error loading data: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Caches the grid mines and rebuilds the Ventsim note with them
        /// </summary>
        /// <param name="close">True to close the form afterwards</param>
        /// <returns>Task</returns>
        private async Task PushToVentsimAsync(bool close = true)
        {
            // Cache to session
            var minesData = (List<MineDataModel>)gridMines.DataSource;
            // The session gets a new list holding the same mine objects, while the note keeps the
            // grid's own list.
            _session.Session.Mines = new List<MineDataModel>(minesData);
            // Throws if no note is selected. The click handler asks for a note first and reports
            // any exception.
            SelectedNote!.ventsimData.MineData = minesData;
            
            // Update the status message
            ShowInfo("Ventsim data loaded to internal database. Moving to next form...");
            
            // First raise the VentsimBuildNoteRequested event to rebuild the Ventsim note with new data
            OnVentsimBuildNoteRequested();
            // Reloading after the rebuild request appends the session mines set above to the data
            // access results.
            await LoadDataAsync();

            // The close flag defaults to true. With false, the form stays open after the push and
            // reload.
            if (close)
            {
                // Finally, set DialogResult to OK and close the form
                DialogResult = DialogResult.OK;
                Close();
            }
        }
        
        /// <summary>
        /// Handles the Save button click event
        /// </summary>
        private async void btnSaveLocal_Click(object sender, EventArgs e)
        {
            try
            {
                // The mines as they were loaded
                var originalMines = _originalMines;
                // Get data from the grid
                var minesData = (List<MineDataModel>)gridMines.DataSource;
                // An empty grid saves nothing. That also means the last mine cannot be removed
                // through a save.
                if (minesData == null || !minesData.Any())
                {
                    ShowWarning("No mines found to save.");
                    return;
                }
                
                // Check for any validation issues
                var isValid = true;
                // Stops at the first invalid mine, since one failure is enough to ask the user.
                foreach (var mine in minesData.Where(mine => !ValidateMine(mine)))
                {
                    isValid = false;
                    break;
                }
                
                if (!isValid)
                {
                    // Only Yes goes on saving. Any other answer returns without touching the
                    // store, the note or the session.
                    if (MessageBox.Show("Some mines have validation errors. Do you want to continue saving?", 
                        "Validation Errors", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    {
                        return;
                    }
                }
                
                // Delete mines that were deleted in the grid
                if (originalMines.Any())
                {
                    // isValid is reused here to hold the result of resolving deletions, and
                    // nothing later reads it.
                    isValid = ResolveDeletedMines(originalMines, minesData);
                }
                foreach (var mine in minesData)
                {
                    // Mines are written one at a time, and the next write waits for the previous
                    // one. A failure partway leaves the earlier mines written and goes to the
                    // catch.
                    await DataAccess.UpdateMineAsync(mine.MineId, mine);
                }
                // The note and the session are only updated after every mine write has succeeded.
                SelectedNote!.ventsimData.MineData = minesData;
                // Cache to session
                _session.Session.Mines = new List<MineDataModel>(minesData);
                // this allows us to recalculate the id's of unedited records
                await LoadDataAsync();
                
                // Save data
                ShowSuccess("All mines data has been saved locally.");
                // Enables pushing once a local save has completed without error.
                btnSaveVentsim.Enabled = true;
                ShowWarning(
                    "If you gate out of this form now, you will loose your edits. Otherwise click \"Push To Ventsim\".");
            }
            catch (Exception ex)
            {
                ShowError($"Error saving data: {ex.Message}");
            }
        }

        /// <summary>
        /// Save data to the mines table
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event data</param>
        private async void btnSaveVentsim_Click(object sender, EventArgs e)
        {
            if (!await PromptForNoteSelectionIfNeeded())
                return;
            try
            {
                await PushToVentsimAsync();
            }
            catch (Exception ex)
            {
                ShowError($"Error loading data to the ventsim note: {ex.Message}");
            }
        }

        /// <summary>
        /// Removes the row from the bound list directly and deletes it from data access and from
        /// the session cache at once, not waiting for Save.
        /// </summary>
        private void gridView_RowDeleting(object sender, DevExpress.Data.RowDeletingEventArgs e)
        {
            // Check if the grid has a DataSource
            if (gridMines.DataSource is List<MineDataModel> sourceData)
            {
                // Get the ID of the row being deleted
                var idToDelete = gridView.GetFocusedRowCellValue("MineId");
                
                // Remove the item from the DataSource list
                if (idToDelete != null)
                {
                    // Equals on the boxed cell value matches only when both the type and the value
                    // agree with MineId.
                    var itemToRemove = sourceData.FirstOrDefault(l => l.MineId.Equals(idToDelete));
                    if (itemToRemove != null)
                    {
                        sourceData.Remove(itemToRemove);
                        
                        // If there's an original data access, remove from cache or mark for deletion
                        if (DataAccess != null)
                        {
                            // Delete from DataAccess if it supports it
                            DataAccess.DeleteMineAsync((long)idToDelete);
                            // Also remove from cached session data
                            var itemsToRemove = _session.Session.Mines.Where(m => 
                                m.MineId.Equals(idToDelete)).ToList();
                            foreach (var item in itemsToRemove)
                            {
                                _session.Session.Mines.Remove(item);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            gridMines = new GridControl();
            gridView = new GridView();
            btnSaveLocal = new SimpleButton();
            btnSaveVentsim = new SimpleButton();
            imageCollection = new ImageCollection(components);
            ((ISupportInitialize)gridMines).BeginInit();
            ((ISupportInitialize)gridView).BeginInit();
            ((ISupportInitialize)imageCollection).BeginInit();
            SuspendLayout();
            // 
            // gridMines
            // 
            gridMines.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            gridMines.Location = new System.Drawing.Point(12, 12);
            gridMines.MainView = gridView;
            gridMines.Name = "gridMines";
            gridMines.Size = new System.Drawing.Size(960, 500);
            gridMines.TabIndex = 0;
            gridMines.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridView });
            // 
            // gridView
            // 
            gridView.GridControl = gridMines;
            gridView.Name = "gridView";
            // 
            // btnSaveLocal
            // 
            btnSaveLocal.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnSaveLocal.Location = new System.Drawing.Point(716, 524);
            btnSaveLocal.Name = "btnSaveLocal";
            btnSaveLocal.Size = new System.Drawing.Size(120, 28);
            btnSaveLocal.TabIndex = 1;
            btnSaveLocal.Text = "Save";
            // 
            // btnSaveVentsim
            // 
            btnSaveVentsim.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnSaveVentsim.Enabled = false;
            btnSaveVentsim.Location = new System.Drawing.Point(852, 524);
            btnSaveVentsim.Name = "btnSaveVentsim";
            btnSaveVentsim.Size = new System.Drawing.Size(120, 28);
            btnSaveVentsim.TabIndex = 2;
            btnSaveVentsim.Text = "Push To Ventsim";
            // 
            // EditMines
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(984, 564);
            Controls.Add(btnSaveVentsim);
            Controls.Add(btnSaveLocal);
            Controls.Add(gridMines);
            Name = "EditMines";
            Text = "Edit Mines";
            ((ISupportInitialize)gridMines).EndInit();
            ((ISupportInitialize)gridView).EndInit();
            ((ISupportInitialize)imageCollection).EndInit();
            ResumeLayout(false);
        }
    }
}
