/*
 * Shows one level's plans in a DevExpress grid, where the user can add, edit, flag for deletion
 * and attach plans, and can build polygon shapes from a plan's GeoJSON. The records go from the
 * data access layer through LoadDataAsync into planData, which is bound to the grid. Grid events
 * then set the IsModified and IsDeleted flags on those row objects. SaveAllChangesAsync collects
 * the flagged rows from the grid's current DataSource and sends each one to ProcessChangesAsync
 * separately. Deleted rows are kept in the bound list and only hidden by the view filter, so they
 * can still be committed on save.
 */
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BralaNex.DataAccess;
using BralaNex.EditForms;
using BralaNex.FileProcessing;

namespace BralaNex;

public class EditLevelPlans : VentsimNotesForm
{
    /// <summary>
    /// One list instance for the form's lifetime; LoadDataAsync clears and refills it, and after a
    /// non-empty load it is the same object as the grid's DataSource.
    /// </summary>
    private readonly List<LevelPlanDataModel> planData;
    /// <summary>
    /// Stays Guid.Empty with the first two constructors; LoadDataAsync then skips the query, and
    /// rows added in the grid get an empty LevelId.
    /// </summary>
    private readonly Guid levelId;

    private IContainer components;
    private GridControl levelPlansGrid;
    private GridView levelPlansView;
    private SimpleButton saveButton;
    private SimpleButton cancelButton;
    private SimpleButton deleteButton;
    private ImageCollection imageCollection;

    /// <summary>
    /// Takes both services from VentsimNote and leaves levelId empty, so the grid starts and stays
    /// without stored plans.
    /// </summary>
    public EditLevelPlans()
        : base(VentsimNote.GetNotesDataAccess(),
              VentsimNote.GetVentsimNoteLookups())
    {
        planData = new List<LevelPlanDataModel>();
        InitializeComponent();
        InitializeDataBindings();
    }

    /// <summary>
    /// A null argument falls back to the service registered in VentsimNote, so callers may pass
    /// only one of the two.
    /// </summary>
    public EditLevelPlans(INotesDataAccess notesDataAccess,
                         ColumnEditors.VentsimNoteLookups ventsimNoteLookups)
        : base(notesDataAccess ?? VentsimNote.GetNotesDataAccess(),
              ventsimNoteLookups ?? VentsimNote.GetVentsimNoteLookups())
    {
        // Initialize with empty list
        planData = new List<LevelPlanDataModel>();
        InitializeComponent();
        InitializeDataBindings();
    }

    /// <summary>
    /// The only constructor that sets a level, so it is the only one whose LoadDataAsync queries
    /// the database.
    /// </summary>
    public EditLevelPlans(INotesDataAccess notesDataAccess,
                         ColumnEditors.VentsimNoteLookups ventsimNoteLookups,
                         Guid levelId)
        : base(notesDataAccess ?? VentsimNote.GetNotesDataAccess(),
              ventsimNoteLookups ?? VentsimNote.GetVentsimNoteLookups())
    {
        this.levelId = levelId;
        // Plans of the level are loaded when the form is shown
        planData = new List<LevelPlanDataModel>();
        InitializeComponent();
        InitializeDataBindings();
    }

    /// <summary>
    /// Must run after InitializeComponent, which creates levelPlansGrid.
    /// </summary>
    private void InitializeDataBindings()
    {
        // Initially set empty data source, will be populated when form is shown
        levelPlansGrid.DataSource = new List<LevelPlanDataModel>();
    }

    protected override async Task LoadDataAsync()
    {
        try
        {
            // With an empty levelId the query is skipped and planData keeps its empty initial
            // contents.
            if (levelId != Guid.Empty)
            {
                var plans = await DataAccess.GetLevelPlanDataForLevel(levelId, null);
                planData.Clear();
                if (plans != null)
                {
                    planData.AddRange(plans);
                }
            }

            // An empty result binds a separate fresh list and returns before ApplyGridFilter, so
            // rows added later go into that list rather than planData; Save still finds them
            // because it reads DataSource.
            if (planData == null || planData.Count == 0)
            {
                levelPlansGrid.DataSource = new List<LevelPlanDataModel>();
                return;
            }

            levelPlansGrid.DataSource = planData;
            ApplyGridFilter();
        }
        catch (Exception ex)
        {
            // Errors are logged and shown in the status line but not rethrown, so callers such as
            // CancelButton_Click always continue after the await.
            NLog.LogManager.GetCurrentClassLogger().Error(ex, "Error refreshing level plan data");
            SetStatus($"Error refreshing data: {ex.Message}");
        }
    }

    /// <summary>
    /// Works from whatever list the grid is bound to; if DataSource is not a List of
    /// LevelPlanDataModel, it treats the set as empty, reports no changes and closes the form.
    /// </summary>
    private async Task SaveAllChangesAsync()
    {
        // Save button - commit all changes to database
        var currentData = levelPlansGrid.DataSource as List<LevelPlanDataModel> ?? new List<LevelPlanDataModel>();
        var pendingChanges = currentData.Where(l => (l.IsNew || l.IsModified) || l.IsDeleted).ToList();

        // Also check for added and deleted items explicitly
        var addedItems = currentData.Where(l => l.Id == Guid.Empty).ToList();
        var deletedItems = currentData.Where(l => l.IsDeleted &&
            !pendingChanges.Contains(l)).ToList();

        // Rows with an empty Id are added whatever their flags. For example, an unflagged row with
        // an empty Id is caught here and nowhere else.
        pendingChanges.AddRange(addedItems);
        pendingChanges.AddRange(deletedItems);

        // Remove rows listed twice; new plans may all still hold the empty Id
        pendingChanges = pendingChanges.Distinct().ToList();

        // With nothing pending the form closes at once, so the status text is set just before
        // Close.
        if (pendingChanges.Count == 0)
        {
            SetStatus("No changes to save");
            Close();
            return;
        }

        // On failure the form stays open and the row flags are untouched, so the user can press
        // Save again.
        var saveSuccess = await SavePlanChangesAsync(pendingChanges);
        if (saveSuccess)
        {
            SetStatus($"Successfully saved {pendingChanges.Count} level plan changes");
            // Close the editor after saving
            Close();
        }
        else
        {
            SetStatus("Error occurred while saving level plan changes");
        }
    }

    /// <summary>
    /// Returns true only if every change was passed to ProcessChangesAsync without an exception.
    /// </summary>
    private async Task<bool> SavePlanChangesAsync(List<LevelPlanDataModel> pendingChanges)
    {
        try
        {
            var changesCount = pendingChanges.Count;
            var deletedCount = pendingChanges.Count(l => l.IsDeleted);
            var addedCount = pendingChanges.Count(l => l.Id == Guid.Empty);
            // Derived by subtraction: for example 5 changes with 1 deleted and 2 empty-Id rows
            // gives 5 - 1 - 2 = 2 modified.
            var modifiedCount = changesCount - deletedCount - addedCount;

            NLog.LogManager.GetCurrentClassLogger().Info(
                $"Committing level plan changes to database... " +
                $"New: {addedCount}, Modified: {modifiedCount}, Deleted: {deletedCount}");

            // Each row is sent in its own single-element call, and both branches make the same
            // call, differing only in the log text. If a call throws part-way, the rows before it
            // have already been sent when false is returned.
            foreach (var change in pendingChanges)
            {
                if (change.Id == Guid.Empty)
                {
                    NLog.LogManager.GetCurrentClassLogger().Debug(
                        $"Saving new item - LevelPlanId: {change.Id}");
                    await DataAccess.ProcessChangesAsync(new[] { change });
                }
                else
                {
                    NLog.LogManager.GetCurrentClassLogger().Debug(
                        $"Updating existing item - LevelPlanId: {change.Id}, IsDeleted: {change.IsDeleted}");
                    await DataAccess.ProcessChangesAsync(new[] { change });
                }
            }

            NLog.LogManager.GetCurrentClassLogger().Info(
                $"Level plan changes committed successfully! {pendingChanges.Count} changes applied.");

            // On success SaveAllChangesAsync replaces this status with its own message before
            // closing.
            SetStatus($"Changes saved: {pendingChanges.Count} items processed (New: {addedCount}, Modified: {modifiedCount}, Deleted: {deletedCount})");
            return true;
        }
        catch (Exception ex)
        {
            NLog.LogManager.GetCurrentClassLogger().Error(ex, "Error committing level plan changes");
            SetStatus($"Error saving changes: {ex.Message}");
            return false;
        }
    }

    #region Event Handlers

    /// <summary>
    /// Defaults for a row added through the grid; the new plan belongs to the form's level.
    /// </summary>
    private void LevelPlansView_InitNewRow(object sender, InitNewRowEventArgs e)
    {
        // Set default values for new rows
        var newRow = levelPlansView.GetRow(e.RowHandle) as LevelPlanDataModel;
        if (newRow != null)
        {
            // Rows created here get a non-empty Id, so the Id == Guid.Empty checks in the save
            // path do not match them. They are picked up only through IsNew, IsModified or
            // IsDeleted, and editing any cell sets IsModified.
            newRow.Id = Guid.NewGuid();
            newRow.LevelId = levelId;
            newRow.Comment = "New Level";
            newRow.CreatedAt = DateTime.UtcNow;
            newRow.UpdatedAt = DateTime.UtcNow;
            levelPlansView.OptionsBehavior.EditingMode = DevExpress.XtraGrid.Views.Grid.GridEditingMode.Inplace;
        }
    }

    /// <summary>
    /// async void event handler: it rebinds an empty list and then reloads, and the reload clears
    /// planData and refetches it, dropping all in-memory flags. Because LoadDataAsync catches its
    /// own errors, Close runs even when the reload fails.
    /// </summary>
    private async void CancelButton_Click(object sender, EventArgs e)
    {
        NLog.LogManager.GetCurrentClassLogger().Debug("Cancel button clicked - canceling all changes");
        // Cancel button - discard all changes and close
        levelPlansGrid.DataSource = new List<LevelPlanDataModel>();
        await LoadDataAsync();
        Close();
    }

    /// <summary>
    /// Needed for the empty-load path, where LoadDataAsync returns before applying the filter.
    /// </summary>
    private void EditLevelPlans_Shown(object sender, EventArgs e)
    {
        ApplyGridFilter();
    }

    /// <summary>
    /// Hides the plans flagged deleted; they stay in the bound list until Save.
    /// </summary>
    private void ApplyGridFilter()
    {
        // DevExpress criteria syntax: rows whose IsDeleted is true are not shown.
        levelPlansView.ActiveFilterString = "[IsDeleted] = False";
    }

    private void AddRowButton_Pressed(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
    {
        // Adds a row at the new-item row and raises InitNewRow, which fills in its defaults.
        levelPlansView.AddNewRow();
    }

    private void DeleteButton_Click(object sender, EventArgs e)
    {
        // With MultiSelect on, this raises RowDeleting once per selected row; that handler cancels
        // each removal and sets the row's IsDeleted flag instead.
        levelPlansView.DeleteSelectedRows();

        // Trigger update when row is deleted - force refresh to show delete state
        // The grid does not see the flag change on its own, so it is refreshed to show the flagged
        // rows.
        levelPlansView.RefreshData();
    }

    /// <summary>
    /// async void button handler that acts on the focused row. It decodes the row's GeoJSON bytes
    /// as UTF-8, converts them to raw polygon bytes and then either inserts a new polygon record
    /// or, after confirmation, overwrites the existing one. The exception thrown for missing
    /// GeoJSON is caught below and shown in the status line.
    /// </summary>
    private async void CreateShapesButton_Pressed(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
    {
        try
        {
            // Get the current record
            var record = levelPlansView.GetRow(levelPlansView.FocusedRowHandle) as LevelPlanDataModel;
            
            if (record != null)
            {
                if (record.LevelPlanGeoJson == null)
                {
                    throw new Exception("No geojson data found for the selected level");
                }

                string featuresJsonString = System.Text.Encoding.UTF8.GetString(record.LevelPlanGeoJson);

                // Process and insert the polygons into MapObjectVertex and MapObjectPoly tables
                byte[] polygonData = await ProcessPolygons.ConvertSingleFeatureStringToRawBytesFormat(featuresJsonString);

                if (polygonData != null)
                {
                    // Save the data to the database
                    var existingRecord = await DataAccess.GetLevelPolygonsByIdAsync(record.Id, record.WorkspaceId);
                    if (existingRecord == null)
                    {
                        await DataAccess.PostLevelPolygonAsync(new LevelPolygonDataModel()
                        {
                            Id = Guid.NewGuid(),
                            LevelPlanId = record.Id,
                            CreatedBy = Environment.UserName,
                            ModifiedBy = Environment.UserName,
                            CreatedUtc = DateTime.UtcNow,
                            ModifiedUtc = DateTime.UtcNow,
                            PolygonRawData = polygonData
                        });
                        SetStatus("Shapes created successfully from level plan.");
                    }
                    else
                    {
                        // If the user chooses Cancel, the stored shapes stay as they are and no
                        // status message is set.
                        if (XtraMessageBox.Show("Overwrite the existed shapes for this level plan?", "Ventsim Note Editor", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                        {
                            existingRecord.PolygonRawData = polygonData;
                            existingRecord.ModifiedBy = Environment.UserName;
                            existingRecord.ModifiedUtc = DateTime.UtcNow;

                            // The same Post call serves both insert and overwrite; only the record
                            // it receives differs.
                            await DataAccess.PostLevelPolygonAsync(existingRecord);
                            SetStatus("Shapes overwritten successfully from level plan.");
                        }
                    }
                }
                else
                {
                    SetStatus("No polygons found in the file");
                }
            }
            else
            {
                SetStatus("No level is selected");
            }
        }
        catch (Exception ex)
        {
            SetStatus($"Error processing file: {ex.Message}");
        }
    }

    private void EditLevelPlanButton_Pressed(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
    {
        // The focused row decides which plan is edited, not the selected rows.
        var record = levelPlansView.GetRow(levelPlansView.FocusedRowHandle) as LevelPlanDataModel;

        if (record != null)
        {
            // Code to get the selected row, edit its attributes
            using var editLevelPlanForm = new EditLevelPlanSingle(DataAccess, Lookups, record); // Create an instance of the edit form

            editLevelPlanForm.Text = "Edit Exhibit Level Plan";

            // Modal; the using declaration disposes the dialog when this method returns.
            editLevelPlanForm.ShowDialog(this); // Show the edit form as a dialog
        }
        else
        {
            SetStatus("No level plan is selected to edit.");
        }
    }

    /// <summary>
    /// The add dialog reports its plan through PlanAdded; this grid changes only when that
    /// event fires.
    /// </summary>
    private void AddLevelPlanButton_Pressed(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
    {
        // add new line dialog
        using var addLevelPlanForm = new AddLevelPlanForm(); // Create an instance of the add form

        // The dialog is modal, so the handler below can only run while ShowDialog is blocking this
        // method.
        addLevelPlanForm.Text = "Add New Exhibit Level Plan";

        // Wire up the plan added event handler
        addLevelPlanForm.PlanAdded += (sender2, addedPlan) =>
        {
            // Refresh the data source when a plan is added
            var currentData = levelPlansGrid.DataSource as List<LevelPlanDataModel> ?? new List<LevelPlanDataModel>();

            // Find the plan and update it (in case it was modified by the AddLevelPlanForm)
            var existingPlan = currentData.FirstOrDefault(p => p.Id == addedPlan.Id);
            // A plan with a matching Id gets the dialog's comment and PDF bytes and a new
            // UpdatedAt, and the grid is rebound to the same list.
            if (existingPlan != null)
            {
                existingPlan.Comment = addedPlan.Comment;
                existingPlan.LevelPlanPdfBytes = addedPlan.LevelPlanPdfBytes;
                existingPlan.UpdatedAt = DateTime.UtcNow;

                // Refresh the grid
                levelPlansGrid.DataSource = currentData;
            }
            else
            {
                // If plan doesn't exist in the data source for some reason
                addedPlan.LevelId = levelId;
                // An unmatched plan is tied to this form's level and appended. If DataSource was
                // not a List, this is the fresh list created above, and it becomes the new
                // DataSource.
                currentData.Add(addedPlan);
                levelPlansGrid.DataSource = currentData;
            }
        };

        addLevelPlanForm.ShowDialog(this); // Show the add form as a dialog
    }

    /// <summary>
    /// Leaves planData untouched; only the grid's binding is replaced.
    /// </summary>
    private void EditLevelPlans_FormClosed(object sender, EventArgs e)
    {
        // Reset state for possible form reuse
        levelPlansGrid.DataSource = new List<LevelPlanDataModel>();
    }

    /// <summary>
    /// Cancelling keeps the row in the bound list so Save can commit the delete; rows of any other
    /// type are removed normally.
    /// </summary>
    private void LevelPlansView_RowDeleting(object sender, RowDeletingEventArgs e)
    {
        // Keep the row and mark it as deleted so the deletion is committed on save
        if (e.Row is LevelPlanDataModel plan)
        {
            plan.IsDeleted = true;
            e.Cancel = true;
        }
    }

    #endregion

    /// <summary>
    /// The components container owns imageCollection, so disposing it releases that too.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the grid and its four action columns. Each action column is an unbound string column
    /// whose editor is a button with the text box hidden, and ShowAlways keeps the buttons visible
    /// without focusing the cell. Each ButtonClick goes to a handler that works on the focused row.
    /// The CellValueChanged lambda sets IsModified on the edited row. The BeginInit/EndInit pairs
    /// bracket all the settings so the controls apply them together.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        levelPlansGrid = new GridControl();
        levelPlansView = new GridView();
        saveButton = new SimpleButton();
        cancelButton = new SimpleButton();
        deleteButton = new SimpleButton();
        imageCollection = new ImageCollection(components);
        var addRowEdit = new RepositoryItemButtonEdit();
        var editPlanEdit = new RepositoryItemButtonEdit();
        var addPlanEdit = new RepositoryItemButtonEdit();
        var createShapesEdit = new RepositoryItemButtonEdit();
        ((ISupportInitialize)levelPlansGrid).BeginInit();
        ((ISupportInitialize)levelPlansView).BeginInit();
        ((ISupportInitialize)imageCollection).BeginInit();
        ((ISupportInitialize)addRowEdit).BeginInit();
        ((ISupportInitialize)editPlanEdit).BeginInit();
        ((ISupportInitialize)addPlanEdit).BeginInit();
        ((ISupportInitialize)createShapesEdit).BeginInit();
        SuspendLayout();

        // addRowEdit
        addRowEdit.Name = "addRowEdit";
        addRowEdit.TextEditStyle = TextEditStyles.HideTextEditor;
        addRowEdit.ButtonClick += AddRowButton_Pressed;

        // editPlanEdit
        editPlanEdit.Name = "editPlanEdit";
        editPlanEdit.TextEditStyle = TextEditStyles.HideTextEditor;
        editPlanEdit.ButtonClick += EditLevelPlanButton_Pressed;

        // addPlanEdit
        addPlanEdit.Name = "addPlanEdit";
        addPlanEdit.TextEditStyle = TextEditStyles.HideTextEditor;
        addPlanEdit.ButtonClick += AddLevelPlanButton_Pressed;

        // createShapesEdit
        createShapesEdit.Name = "createShapesEdit";
        createShapesEdit.TextEditStyle = TextEditStyles.HideTextEditor;
        createShapesEdit.ButtonClick += CreateShapesButton_Pressed;

        // levelPlansGrid
        levelPlansGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        levelPlansGrid.Location = new Point(12, 12);
        levelPlansGrid.MainView = levelPlansView;
        levelPlansGrid.Name = "levelPlansGrid";
        levelPlansGrid.RepositoryItems.AddRange(new RepositoryItem[] { addRowEdit, editPlanEdit, addPlanEdit, createShapesEdit });
        levelPlansGrid.Size = new Size(760, 396);
        levelPlansGrid.TabIndex = 0;
        levelPlansGrid.ViewCollection.AddRange(new BaseView[] { levelPlansView });

        // levelPlansView
        levelPlansView.Columns.AddRange(new GridColumn[]
        {
            new GridColumn { FieldName = "Date", Caption = "Date", Visible = true },
            new GridColumn { FieldName = "Comment", Caption = "Level Plan", Visible = true },
            new GridColumn { FieldName = "IsActive", Caption = "Active", Visible = true },
            new GridColumn { FieldName = "UpdatedAt", Caption = "Modified (UTC)", Visible = true, OptionsColumn = { AllowEdit = false } },
            new GridColumn { FieldName = "AddRowAction", Caption = "Add Row", UnboundDataType = typeof(string), ColumnEdit = addRowEdit, Visible = true },
            new GridColumn { FieldName = "EditPlanAction", Caption = "Edit", UnboundDataType = typeof(string), ColumnEdit = editPlanEdit, Visible = true },
            new GridColumn { FieldName = "AddPlanAction", Caption = "Add Plan", UnboundDataType = typeof(string), ColumnEdit = addPlanEdit, Visible = true },
            new GridColumn { FieldName = "CreateShapesAction", Caption = "Create Shapes", UnboundDataType = typeof(string), ColumnEdit = createShapesEdit, Visible = true }
        });
        levelPlansView.GridControl = levelPlansGrid;
        levelPlansView.Name = "levelPlansView";
        levelPlansView.OptionsSelection.MultiSelect = true;
        levelPlansView.OptionsView.ShowButtonMode = ShowButtonModeEnum.ShowAlways;
        levelPlansView.OptionsView.NewItemRowPosition = NewItemRowPosition.Bottom;
        levelPlansView.InitNewRow += LevelPlansView_InitNewRow;
        levelPlansView.RowDeleting += LevelPlansView_RowDeleting;
        levelPlansView.CellValueChanged += (s, e) => { if (levelPlansView.GetRow(e.RowHandle) is LevelPlanDataModel plan) plan.IsModified = true; };

        // saveButton
        saveButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        saveButton.Location = new Point(536, 422);
        saveButton.Name = "saveButton";
        saveButton.Size = new Size(75, 27);
        saveButton.TabIndex = 1;
        saveButton.Text = "Save";
        saveButton.Click += async (s, e) => await SaveAllChangesAsync();

        // cancelButton
        cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        cancelButton.Location = new Point(617, 422);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(75, 27);
        cancelButton.TabIndex = 2;
        cancelButton.Text = "Cancel";
        cancelButton.Click += CancelButton_Click;

        // deleteButton
        deleteButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        deleteButton.Location = new Point(698, 422);
        deleteButton.Name = "deleteButton";
        deleteButton.Size = new Size(75, 27);
        deleteButton.TabIndex = 3;
        deleteButton.Text = "Delete";
        deleteButton.Click += DeleteButton_Click;

        // EditLevelPlans
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(784, 461);
        Controls.Add(levelPlansGrid);
        Controls.Add(saveButton);
        Controls.Add(cancelButton);
        Controls.Add(deleteButton);
        Name = "EditLevelPlans";
        Text = "Edit Level Plans";
        Shown += EditLevelPlans_Shown;
        FormClosed += EditLevelPlans_FormClosed;
        ((ISupportInitialize)addRowEdit).EndInit();
        ((ISupportInitialize)editPlanEdit).EndInit();
        ((ISupportInitialize)addPlanEdit).EndInit();
        ((ISupportInitialize)createShapesEdit).EndInit();
        ((ISupportInitialize)imageCollection).EndInit();
        ((ISupportInitialize)levelPlansView).EndInit();
        ((ISupportInitialize)levelPlansGrid).EndInit();
        ResumeLayout(false);
    }
}
