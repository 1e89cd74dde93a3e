using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.EditForms;
using BralaNex.Model;
using BralaNex.Utils;

namespace BralaNex
{
    /// <summary>
    /// Form for editing Levels
    /// </summary>
    public class EditLevels : VentsimNotesForm
    {   
        #region data structures
        /// <summary>
        /// Loaded rows kept apart from the grid copies, so a save can compare them and find which
        /// levels were deleted.
        /// </summary>
        private readonly List<LevelDataModel> _originalLevels = new List<LevelDataModel>();
        #endregion

        private IContainer components;
        private GridControl gridLevels;
        private GridView gridView;
        private SimpleButton btnSaveLocal;
        private SimpleButton btnSaveVentsim;
        private ImageCollection imageCollection;
        
        /// <summary>
        /// Default constructor
        /// </summary>
        public EditLevels()
        {
            InitializeComponent();
            SetupUI();
        }

        /// <summary>
        /// Constructor with dependency injection
        /// </summary>
        /// <param name="notesDataAccess">Data access for Ventsim files and field values</param>
        /// <param name="ventsimNoteLookups">Lookup data for controls</param>
        public EditLevels(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups) : base(notesDataAccess, ventsimNoteLookups)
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
            Text = "Edit Levels";
            StartPosition = FormStartPosition.CenterScreen;
            
            // Configure grid view
            gridLevels.ViewCollection.Clear();
            // This reuses the view the designer set as the main view, unlike the mines form, which
            // creates a new one. The view collection has just been cleared, so this view stays the
            // main view but is no longer in the collection.
            gridView = (GridView)gridLevels.MainView;

            // Configure grid view properties
            gridView.OptionsBehavior.EditingMode = DevExpress.XtraGrid.Views.Grid.GridEditingMode.Default;
            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsView.ColumnAutoWidth = false;
            gridView.InitNewRow += gridView_InitNewRow;
            // Handle row deletion events
            gridView.RowDeleting += gridView_RowDeleting;

            // Allow adding, editing, deleting
            gridView.OptionsBehavior.Editable = true;
            gridView.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;

            // Form events (the base form loads the data when it is shown)
            Shown += EditLevels_Shown;

            // Grid events
            gridView.InvalidRowException += (s, e) => { e.ExceptionMode = DevExpress.XtraEditors.Controls.ExceptionMode.Ignore; };
            // Row errors are never reported and every row passes grid validation. Checking happens
            // only when Save is clicked.
            gridView.ValidateRow += (s, e) => { e.Valid = true; };
            // An edited level is saved as modified
            gridView.CellValueChanged += (s, e) => { if (gridView.GetRow(e.RowHandle) is LevelDataModel level) level.IsModified = true; };

            // Local save button event handler
            btnSaveLocal.Click += btnSaveLocal_Click;

            // Ventsim save button event handler
            btnSaveVentsim.Click += btnSaveVentsim_Click;

            // Add custom draw row cell event to highlight new cells
            gridView.CustomDrawCell += gridView_CustomDrawCell;
        }

        /// <summary>
        /// Highlights the cells of the new item row
        /// </summary>
        private void gridView_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
        {
            // NewItemRowHandle marks the empty row at the bottom, so only the row for adding a
            // level is tinted.
            if (e.RowHandle == GridControl.NewItemRowHandle)
            {
                e.Appearance.BackColor = Color.LightYellow;
            }
        }

        /// <summary>
        /// Focuses the first visible column of a new row
        /// </summary>
        private void gridView_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            if (gridView.VisibleColumns.Count > 0)
            {
                gridView.FocusedColumn = gridView.VisibleColumns[0];
            }
        }

        /// <summary>
        /// Handles the Shown event of the form
        /// </summary>
        private void EditLevels_Shown(object sender, EventArgs e)
        {
            // The push button starts disabled. It is turned on here only when the host takes pushed
            // levels, or after a local save.
            if (NoteCallbacks.LevelsPushed != null)
            {
                // Database and grid are already loaded in LoadDataAsync
                // Enable the save to ventsim button
                btnSaveVentsim.Enabled = true;
            }
        }

        /// <summary>
        /// Loads the form data
        /// </summary>
        protected override async Task LoadDataAsync()
        {
            try
            {
                var levels = await DataAccess.GetAllLevels();

                // Keep the loaded levels for identifying deleted records
                _originalLevels.Clear();
                // Holds the same object references as the loaded list, not copies.
                _originalLevels.AddRange(levels);

                // Deep copy through the level's stored fields
                var levelsCopy = new List<LevelDataModel>();
                foreach (var level in levels)
                {
                    // Grid edits change only these copies.
                    var copy = new LevelDataModel();
                    copy.UpdateFromJSON(ServerDatabaseHelper.ToJson(level));
                    levelsCopy.Add(copy);
                }

                // Load into the grid
                gridLevels.DataSource = levelsCopy;
                gridView.RefreshData();
                SetFormatting();
                // The button column that opens the plans of a level, added once
                if (gridView.Columns.ColumnByFieldName("LevelPlans") == null)
                    AddGridButtonColumn(gridView, "LevelPlans", "Level Plans", imageCollection, 0,
                        DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph, LevelPlans_ButtonClick);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error loading data: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Caches the grid levels, rebuilds the Ventsim note with them and closes the form
        /// </summary>
        /// <returns>Task</returns>
        private async Task PushToVentsimAsync()
        {
            // The host gets the grid's own list
            var levelsData = (List<LevelDataModel>)gridLevels.DataSource;
            
            // Update the status message
            ShowInfo("Ventsim data loaded to internal database. Moving to next form...");
            
            // First hand the levels to the host, which rebuilds its note with the new data
            NoteCallbacks.LevelsPushed(levelsData);
            // The reload runs before closing.
            await LoadDataAsync();

            // Finally, set DialogResult to OK and close the form
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Handles the Save button click event
        /// </summary>
        private async void btnSaveLocal_Click(object sender, EventArgs e)
        {
            try
            {
                // The levels as they were loaded
                var originalLevels = _originalLevels;
                // Get data from the grid
                var levelsData = (List<LevelDataModel>)gridLevels.DataSource;

                if (levelsData == null || !levelsData.Any())
                {
                    ShowWarning("No levels found to save.");
                    return;
                }

                // Check for any validation issues
                var isValid = true;
                // Visits every level without stopping early, so ValidateLevels runs on each row
                // even after the first failure.
                foreach (var levels in from levels in levelsData where !ValidateLevels(levels) select levels)
                {
                    isValid = false;
                }

                if (!isValid)
                {
                    if (MessageBox.Show("Some levels have validation errors. Do you want to continue saving?",
                                     "Validation Errors", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    {
                        return;
                    }
                }

                // Delete levels that were deleted in the grid
                if (originalLevels.Any())
                {
                    // isValid is overwritten by the result of resolving deletions, and nothing
                    // later reads it.
                    isValid = ResolveDeletedLevels(originalLevels, levelsData);
                }
                // New, edited and deleted levels are written together
                await DataAccess.ProcessChangesAsync(levelsData);
                // This allows us to recalculate the Ids of unedited records
                await LoadDataAsync();

                // Update the status
                ShowSuccess("All levels data has been saved locally.");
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
        /// A level needs a name, and its upper elevation may not lie below its lower one
        /// </summary>
        private static bool ValidateLevels(LevelDataModel level)
        {
            return !string.IsNullOrWhiteSpace(level.Name) && level.UpperElevation >= level.LowerElevation;
        }

        /// <summary>
        /// Marks the loaded levels that are no longer in the grid as deleted and adds them to the
        /// list, so the save stores their deletion; true when there were none.
        /// </summary>
        private static bool ResolveDeletedLevels(List<LevelDataModel> originalLevels, List<LevelDataModel> levelsData)
        {
            var deleted = originalLevels.Where(o => levelsData.All(l => l.Id != o.Id)).ToList();
            deleted.ForEach(l => l.IsDeleted = true);
            levelsData.AddRange(deleted);
            return deleted.Count == 0;
        }

        /// <summary>
        /// Opens the plans of the level in the clicked row; a level is saved before it has plans
        /// </summary>
        private void LevelPlans_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            if (!(gridView.GetFocusedRow() is LevelDataModel level) || level.IsNew)
                return;
            using (var plans = new EditLevelPlans(DataAccess, Lookups, level.Id))
                plans.ShowDialog(this);
        }

        /// <summary>
        /// Handles the "Save to Ventsim" button click event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event data</param>
        private async void btnSaveVentsim_Click(object sender, EventArgs e)
        {
            // Nothing is pushed when the host takes no levels
            if (NoteCallbacks.LevelsPushed == null)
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
        /// The row is removed from the list, from data access and from the loaded levels at once,
        /// not waiting for Save.
        /// </summary>
        private void gridView_RowDeleting(object sender, DevExpress.Data.RowDeletingEventArgs e)
        {
            // Check if the grid has a DataSource
            if (gridLevels.DataSource is List<LevelDataModel> sourceData)
            {
                // Get the ID of the row being deleted
                var idToDelete = gridView.GetFocusedRowCellValue("Id");
                        
                // Remove the level from the DataSource list
                if (idToDelete != null)
                {
                    // The row being deleted itself, as new levels all share the empty Id
                    var itemToRemove = sourceData.FirstOrDefault(l => l == e.Row);
                    if (itemToRemove != null)
                    {
                        sourceData.Remove(itemToRemove);
                        // Removed here, so the grid does not remove another row in its place
                        e.Cancel = true;
                                
                        // If there's an original data access, remove from cache or mark for deletion
                        if (DataAccess != null)
                        {
                            // Delete from DataAccess: the level is stored as deleted
                            itemToRemove.IsDeleted = true;
                            DataAccess.ProcessChangesAsync(new List<LevelDataModel> { itemToRemove });
                            // Also remove from the loaded levels, so a save does not delete it again
                            _originalLevels.RemoveAll(m => m.Id == itemToRemove.Id);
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
            gridLevels = new GridControl();
            gridView = new GridView();
            btnSaveLocal = new SimpleButton();
            btnSaveVentsim = new SimpleButton();
            imageCollection = new ImageCollection(components);
            ((ISupportInitialize)gridLevels).BeginInit();
            ((ISupportInitialize)gridView).BeginInit();
            ((ISupportInitialize)imageCollection).BeginInit();
            SuspendLayout();
            // 
            // gridLevels
            // 
            gridLevels.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            gridLevels.Location = new System.Drawing.Point(12, 12);
            gridLevels.MainView = gridView;
            gridLevels.Name = "gridLevels";
            gridLevels.Size = new System.Drawing.Size(960, 500);
            gridLevels.TabIndex = 0;
            gridLevels.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridView });
            // 
            // gridView
            // 
            gridView.GridControl = gridLevels;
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
            // EditLevels
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(984, 564);
            Controls.Add(btnSaveVentsim);
            Controls.Add(btnSaveLocal);
            Controls.Add(gridLevels);
            Name = "EditLevels";
            Text = "Edit Levels";
            ((ISupportInitialize)gridLevels).EndInit();
            ((ISupportInitialize)gridView).EndInit();
            ((ISupportInitialize)imageCollection).EndInit();
            ResumeLayout(false);
        }
    }
}
