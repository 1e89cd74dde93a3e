/*
 * Base window for the notes editing forms. It holds the data access, the lookups, a binding source
 * and a validation helper built from them, plus a progress controller. Once the form is first
 * shown, it runs OnFormLoadAsync, which by default calls the overridable LoadDataAsync. Derived
 * forms get helpers for message boxes, a bottom status line, grid formatting and change tracking,
 * row validation text, a match counter and grid button columns. Dispose releases the progress
 * controller.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Utils;
using NLog;
using BralaNex.Utils;
using DevExpress.Data;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.Model;

namespace BralaNex.EditForms
{
    /// <summary>
    /// Base form for the notes editors. Derived forms override LoadDataAsync and
    /// CanFullEditDeleteRow.
    /// </summary>
    public class VentsimNotesForm : System.Windows.Forms.Form
    {
        #region Private Fields and Variables

        /// <summary>
        /// One logger shared by the class; ShowError writes to it.
        /// </summary>
        protected static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Caption of the forms' message boxes.
        /// </summary>
        protected const string TITLE = "Notes";
        /// <summary>
        /// Created once in the constructor and shared with the validation helper.
        /// </summary>
        protected readonly BindingSource BindingSource;
        protected readonly VentsimNoteLookups Lookups;
        protected readonly INotesDataAccess DataAccess;
        protected DataGridValidationHelper ValidationHelper;

        /// <summary>
        /// Created with this form as its owner and disposed in Dispose.
        /// </summary>
        private readonly ProgressController _progressController;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Counter that derived forms lay out with their own controls; ConfigureNavigationCounter
        /// shows it.
        /// </summary>
        protected DevExpress.XtraEditors.SpinEdit navCountSpin;
        /// <summary>
        /// Hidden until SetStatus receives a non-empty message.
        /// </summary>
        private DevExpress.XtraEditors.LabelControl statusLabel;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves the data access and lookups null, so the validation helper is also built with a
        /// null data access.
        /// </summary>
        public VentsimNotesForm() : this(null, null)
        {
        }

        /// <summary>
        /// The fields are assigned before the validation helper is built, so the helper receives
        /// them. Shown is hooked last, so data loads after the window first appears rather than
        /// during construction.
        /// </summary>
        public VentsimNotesForm(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups)
        {
            DataAccess = notesDataAccess;
            Lookups = ventsimNoteLookups;
            BindingSource = new BindingSource();
            ValidationHelper = new DataGridValidationHelper(DataAccess, BindingSource, CanFullEditDeleteRow);
            _progressController = new ProgressController(this);
            InitializeComponent();
            Shown += VentsimNotesForm_Shown;
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.navCountSpin = new DevExpress.XtraEditors.SpinEdit();
            this.statusLabel = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.navCountSpin.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // navCountSpin
            // 
            this.navCountSpin.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.navCountSpin.DecimalPlaces = 0;
            this.navCountSpin.Location = new System.Drawing.Point(12, 238);
            this.navCountSpin.Name = "navCountSpin";
            this.navCountSpin.ReadOnly = true;
            this.navCountSpin.Size = new System.Drawing.Size(60, 20);
            this.navCountSpin.Visible = false;
            // 
            // statusLabel
            // 
            this.statusLabel.AutoSize = false;
            this.statusLabel.Dock = DockStyle.Bottom;
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(284, 20);
            this.statusLabel.Visible = false;
            // 
            // VentsimNotesForm
            // 
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Controls.Add(this.navCountSpin);
            this.Controls.Add(this.statusLabel);
            this.Name = "VentsimNotesForm";
            ((System.ComponentModel.ISupportInitialize)(this.navCountSpin.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Shown fires the first time the form is displayed. Because the handler is async void, a
        /// load failure surfaces on the UI thread.
        /// </summary>
        private async void VentsimNotesForm_Shown(object sender, EventArgs e)
        {
            await OnFormLoadAsync();
        }

        #endregion

        #region Utility Methods
        /// <summary>
        /// Applies the models' grid attributes (hidden, width, centred) to every grid on the form,
        /// and marks its changed cells, with their original values as tooltips (attached once per
        /// grid).
        /// </summary>
        protected void SetFormatting()
        {
            foreach (var gridView in FindGridViews(this))
            {
                gridView.ApplyCustomGridAttributes();
                if (gridView.GridControl.ToolTipController == null)
                {
                    gridView.RowCellStyle += ValidationHelper.Grid_RowCellStyle_TrackChangeProperties;
                    ValidationHelper.SetToolTipController(gridView.GridControl);
                    // A cell edited in the grid counts as a change of that field of its row.
                    gridView.CellValueChanged += (s, e) => (gridView.GetRow(e.RowHandle) as TrackChangeProperties)?.ModifiedFields.Add(e.Column?.FieldName);
                }
            }
        }

        /// <summary>
        /// Walks the control tree depth first and lazily. It yields only grid controls whose main
        /// view is a GridView, and it also searches inside each grid's own child controls.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<GridView> FindGridViews(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                if (control is DevExpress.XtraGrid.GridControl gridControl && gridControl.MainView is GridView gridView)
                    yield return gridView;
                foreach (var child in FindGridViews(control))
                    yield return child;
            }
        }

        /// <summary>
        /// The caption is the form's Text, not TITLE.
        /// </summary>
        protected void ShowInfo(string message) =>
            XtraMessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);

        protected void ShowSuccess(string message) =>
            XtraMessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);

        protected void ShowWarning(string message) =>
            XtraMessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);

        /// <summary>
        /// Logs the exception, when one is given, and shows the message.
        /// </summary>
        protected void ShowError(string message, Exception exception = null)
        {
            // Only a supplied exception is logged; the message box appears either way.
            if (exception != null)
                Logger.Error(exception, message);
            XtraMessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        protected DialogResult ConfirmDelete() =>
            XtraMessageBox.Show(this, "Delete the selected row?", "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

        /// <summary>
        /// Shows a message on the form's status line; an empty colour keeps the normal text colour.
        /// </summary>
        protected void SetStatus(string message, System.Drawing.Color color = default, bool bold = false)
        {
            statusLabel.Text = message;
            // Default(Color) is Empty, so calling without a colour uses the system control text
            // colour.
            statusLabel.ForeColor = color.IsEmpty ? System.Drawing.SystemColors.ControlText : color;
            // Builds a new font from the form's font on every call.
            statusLabel.Font = new System.Drawing.Font(Font, bold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular);
            // A null or empty message hides the line; ClearStatus relies on this by passing null.
            statusLabel.Visible = !string.IsNullOrEmpty(message);
            statusLabel.BringToFront();
        }

        protected void ClearStatus() => SetStatus(null);

        /// <summary>
        /// The first required field the row leaves empty, with its line number; null when the row
        /// has none.
        /// </summary>
        protected string GetRowValidationMessage(int rowHandle, ColumnView view)
        {
            // Returns null when the view is null, the row is not tracked, or all required fields
            // are filled.
            if (view?.GetRow(rowHandle) is TrackChangeProperties row
                && !ValidationHelper.ValidateRequiredFields(row, out var message))
            {
                return $"Line {rowHandle + 1}: {message}";
            }
            return null;
        }

        /// <summary>
        /// Clears the sorting and filters the user set on the grid.
        /// </summary>
        protected void MakeDefaultGridColumnSort(GridView gridView)
        {
            gridView.ClearSorting();
            gridView.ClearColumnsFilter();
        }

        /// <summary>
        /// Drops unsaved edits by loading the rows again from the data store.
        /// </summary>
        protected async Task PerformReset()
        {
            // The status line is cleared before the reload, so an old message does not sit beside
            // the fresh rows.
            ClearStatus();
            await LoadDataAsync();
        }

        /// <summary>
        /// Shows navCountSpin holding how many of the first count rows match.
        /// </summary>
        protected void ConfigureNavigationCounter(int count, Func<int, bool> isCounted)
        {
            // Tests indices 0 through count − 1. For example, count 5 with matches at 1 and 3
            // shows 2. A count of zero or less shows 0, and the counter is still made visible.
            var matches = 0;
            for (var i = 0; i < count; i++)
            {
                if (isCounted(i))
                    matches++;
            }
            navCountSpin.EditValue = matches;
            navCountSpin.Visible = true;
            navCountSpin.BringToFront();
        }


        #endregion

        #region Private Methods
        /// <summary>
        /// Hook run once when the form is first shown. By default it just loads the data.
        /// </summary>
        protected virtual async Task OnFormLoadAsync()
        {
            await LoadDataAsync();
        }

        /// <summary>
        /// Does nothing by default; derived forms override it to fetch and bind their rows.
        /// </summary>
        protected virtual async Task LoadDataAsync()
        {
        }
        /// <summary>
        /// Passed to the validation helper in the constructor; by default every row counts as fully
        /// editable and deletable.
        /// </summary>
        protected virtual bool CanFullEditDeleteRow(TrackChangeProperties row)
        {
            return true;
        }
        #endregion

        #region Progress Handling
        protected void ShowProgress(string caption = "Loading Data...",
            string description = "Please wait...", int delayMs = 250)
        {
            _progressController.ShowProgress(caption, description, delayMs);
        }

        protected void CloseProgress()
        {
            _progressController.CloseProgress();
        }
        #endregion

        #region Button Column Creation

        /// <summary>
        /// Adds an unbound, fixed-width column whose cell shows a single button that raises
        /// clickHandler.
        /// </summary>
        protected void AddGridButtonColumn(
            GridView gridView,
            string fieldName,
            string caption,
            ImageCollection imageCollection,
            int imageIndex,
            ButtonPredefines glyph,
            ButtonPressedEventHandler clickHandler,
            int width = 80)
        {
            // HideTextEditor leaves only the button visible in the cell.
            var buttonEdit = new RepositoryItemButtonEdit { TextEditStyle = TextEditStyles.HideTextEditor };
            // Removes the default button so that only the configured one remains.
            buttonEdit.Buttons.Clear();
            buttonEdit.Buttons.Add(new EditorButton(glyph)
            {
                Image = imageCollection != null && imageIndex >= 0 && imageIndex < imageCollection.Images.Count
                    ? imageCollection.Images[imageIndex] : null,
                ToolTip = caption
            });
            buttonEdit.ButtonClick += clickHandler;
            // With no grid control the editor is not registered, but the column is still added.
            gridView.GridControl?.RepositoryItems.Add(buttonEdit);

            var column = new DevExpress.XtraGrid.Columns.GridColumn
            {
                FieldName = fieldName,
                Caption = caption,
                ColumnEdit = buttonEdit,
                UnboundDataType = typeof(object),
                Visible = true,
                Width = width
            };
            column.OptionsColumn.FixedWidth = true;
            gridView.Columns.Add(column);
        }
        #endregion

        #region Disposal
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The progress controller is released only on explicit disposal, not from a finalizer.
            if (disposing)
            {
                _progressController?.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }


}
