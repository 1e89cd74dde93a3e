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
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.EditForms;
using BralaNex.Model;
using BralaNex.Utils;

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

            // Form events (the base form loads the data when it is shown)
            Shown += EditMines_Shown;
            
            // Grid events
            gridView.InvalidRowException += (s, e) => { e.ExceptionMode = DevExpress.XtraEditors.Controls.ExceptionMode.Ignore; };
            gridView.ValidateRow += (s, e) => { e.Valid = true; };
            // An edited mine is saved as modified
            gridView.CellValueChanged += (s, e) => { if (gridView.GetRow(e.RowHandle) is MineDataModel mine) mine.IsModified = true; };
            
            // Preview mode event handler - check value from row data prior to edit
            gridView.ShowingEditor += ValidationHelper.Grid_ShowingEditor_RestrictOfflineEdits;
            
            // Local save button event handler
            btnSaveLocal.Click += btnSaveLocal_Click;
            
            // Ventsim save button event handler
            btnSaveVentsim.Click += btnSaveVentsim_Click;
            
            // Tab order events for controls to allow cell navigation within the grid
            gridMines.PreviewKeyDown += gridMines_PreviewKeyDown;

            // Enter key press handler to move to next cell in grid
            gridMines.KeyDown += gridMines_KeyDown;
        }

        /// <summary>
        /// Makes Enter and Tab reach the grid's key handling instead of moving between controls
        /// </summary>
        private void gridMines_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Tab)
                e.IsInputKey = true;
        }

        /// <summary>
        /// Focuses the next visible cell of the row, or the first cell of the next row
        /// </summary>
        private void MoveToNextCell()
        {
            var columns = gridView.VisibleColumns;
            var index = columns.IndexOf(gridView.FocusedColumn);
            if (index < columns.Count - 1)
            {
                gridView.FocusedColumn = columns[index + 1];
            }
            else if (gridView.FocusedRowHandle < gridView.RowCount - 1)
            {
                gridView.FocusedRowHandle++;
                gridView.FocusedColumn = columns[0];
            }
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
            // The push button starts disabled in the designer. It is turned on here only when the
            // host takes pushed mines, or after a local save.
            if (NoteCallbacks.MinesPushed != null)
            {
                // Database and grid are already loaded in LoadDataAsync
                // Just enable the load button
                if (btnSaveVentsim != null)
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
                var allMines = await DataAccess.GetAllMines();

                // Keep the loaded mines for identifying deleted records
                _originalMines.Clear();
                // Holds the same object references as the data access list, not copies.
                _originalMines.AddRange(allMines);

                // Deep copy for editing in the grid
                var minesCopy = new List<MineDataModel>();
                foreach (var mine in allMines)
                {
                    // Grid edits change only these copies. The originals stay as loaded until the
                    // next save or load.
                    var copy = new MineDataModel();
                    copy.UpdateFromJSON(ServerDatabaseHelper.ToJson(mine));
                    minesCopy.Add(copy);
                }
                
                // Load into the grid
                gridMines.DataSource = minesCopy;
                // RefreshData makes the view read the list again after the data source is swapped.
                gridView.RefreshData();
                SetFormatting();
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
            // The host gets the grid's own list
            var minesData = (List<MineDataModel>)gridMines.DataSource;
            
            // Update the status message
            ShowInfo("Ventsim data loaded to internal database. Moving to next form...");
            
            // First hand the mines to the host, which rebuilds its note with the new data
            NoteCallbacks.MinesPushed(minesData);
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
                // New, edited and deleted mines are written together
                await DataAccess.ProcessChangesAsync(minesData);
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
        /// A mine needs a name
        /// </summary>
        private static bool ValidateMine(MineDataModel mine)
        {
            return !string.IsNullOrWhiteSpace(mine.Name);
        }

        /// <summary>
        /// Marks the loaded mines that are no longer in the grid as deleted and adds them to the
        /// list, so the save stores their deletion; true when there were none.
        /// </summary>
        private static bool ResolveDeletedMines(List<MineDataModel> originalMines, List<MineDataModel> minesData)
        {
            var deleted = originalMines.Where(o => minesData.All(m => m.Id != o.Id)).ToList();
            deleted.ForEach(m => m.IsDeleted = true);
            minesData.AddRange(deleted);
            return deleted.Count == 0;
        }

        /// <summary>
        /// Save data to the mines table
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event data</param>
        private async void btnSaveVentsim_Click(object sender, EventArgs e)
        {
            // Nothing is pushed when the host takes no mines
            if (NoteCallbacks.MinesPushed == null)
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
        /// the loaded mines at once, not waiting for Save.
        /// </summary>
        private void gridView_RowDeleting(object sender, DevExpress.Data.RowDeletingEventArgs e)
        {
            // Check if the grid has a DataSource
            if (gridMines.DataSource is List<MineDataModel> sourceData)
            {
                // Get the ID of the row being deleted
                var idToDelete = gridView.GetFocusedRowCellValue("Id");
                
                // Remove the item from the DataSource list
                if (idToDelete != null)
                {
                    // The row being deleted itself, as new mines all share the Id 0
                    var itemToRemove = sourceData.FirstOrDefault(l => l == e.Row);
                    if (itemToRemove != null)
                    {
                        sourceData.Remove(itemToRemove);
                        // Removed here, so the grid does not remove another row in its place
                        e.Cancel = true;
                        
                        // If there's an original data access, remove from cache or mark for deletion
                        if (DataAccess != null)
                        {
                            // Delete from DataAccess: the mine is stored as deleted
                            itemToRemove.IsDeleted = true;
                            DataAccess.ProcessChangesAsync(new List<MineDataModel> { itemToRemove });
                            // Also remove from the loaded mines, so a save does not delete it again
                            _originalMines.RemoveAll(m => m.Id == itemToRemove.Id);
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
