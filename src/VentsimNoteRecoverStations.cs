/*
 * Lists deleted stations in a DevExpress grid and restores them one at a time, from either a
 * per-row plus button or the Recover button acting on the focused row. On form load and on
 * Refresh, LoadDataAsync fetches rows from DeletedItemsRecoveryService, binds them to the grid and
 * reapplies the column formatting. That formatting adds an unbound button column if it is missing
 * and passes it to GridFormattingHelper along with the restore handler. A restore sends a one-row
 * list to the service, reloads the grid and writes the recovered and failed counts to the info
 * label. GridFormattingHelper also holds a shared color palette, an import-name matcher and a tab
 * header colorer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using NLog;
using BralaNex.DataAccess;
using BralaNex.Model;
using BralaNex.Utils;

namespace BralaNex
{
    /// <summary>
    ///     Form for recovering deleted stations.
    ///     Displays a list of deleted stations and restores the selected one.
    /// </summary>
    public class VentsimNoteRecoverStations : Form
    {
        protected static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly ProgressController _progressController;
        /// <summary>
        /// Stays null when the parameterless constructor is used, in which case every load yields
        /// an empty list.
        /// </summary>
        private DeletedItemsRecoveryService _recoveryService;
        protected readonly BindingSource BindingSource;
        /// <summary>
        /// Replaced with a fresh list on each load and bound directly as the grid's data source.
        /// </summary>
        private BindingList<DeletedStationRecoveryRow> _deletedStations;


        protected DataGridValidationHelper ValidationHelper;

        private IContainer components;
        private SimpleButton btnRecover;
        private GridControl gridControl1;
        private GridView gvTrackChanges;
        private SimpleButton btnRefresh;
        private LabelControl lblInfo;

        /// <summary>
        /// Leaves the recovery service unset, so the grid loads empty.
        /// </summary>
        public VentsimNoteRecoverStations()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     Constructor with dependency injection for notes data access.
        /// </summary>
        /// <param name="notesDataAccess">The notes data access service</param>
        public VentsimNoteRecoverStations(INotesDataAccess notesDataAccess)
        {
            InitializeComponent();
            _recoveryService = new DeletedItemsRecoveryService(notesDataAccess);
        }

        private bool SelectableCellEditable(TrackChangeProperties row)
        {
            return true;
        }

        private async void FormLoad(object sender, EventArgs e)
        {
            await LoadDataAsync();
        }

        /// <summary>
        ///     Configures the recovered-state check column and the per-row recover button.
        /// </summary>
        protected void SetFormatting()
        {
            gvTrackChanges.ApplyCustomGridAttributes();
            // SetFormatting runs on every reload, so this check adds the unbound button column
            // only once, placing it after the current visible columns.
            if (gvTrackChanges.Columns["btnRecover"] == null)
                gvTrackChanges.Columns.Insert(gvTrackChanges.VisibleColumns.Count, new GridColumn { FieldName = "btnRecover", Caption = " ", UnboundDataType = typeof(object), Visible = true });
            //set look and feel grid for show ok/not ok checkbox 
            GridFormattingHelper.ConfigureRecoverColumns(gvTrackChanges,
                "ok", "not ok",
                null,
                0, ButtonPredefines.Plus,
                async (o, e) =>
                {
                    // Only the Plus kind, which is the button kind passed to
                    // ConfigureRecoverColumns below, starts a restore; any other kind falls
                    // through and does nothing.
                    switch (e.Button.Kind)
                    {
                        case ButtonPredefines.Plus:
                            await RestoreStation(
                                (DeletedStationRecoveryRow)gvTrackChanges.GetFocusedRow()
                            );

                            // After a restore, focus moves to the recover column of the reloaded
                            // list.
                            gvTrackChanges.FocusedColumn = gvTrackChanges.Columns.ColumnByFieldName("Recover");

                            break;
                        default:
                            break;
                    }
                }
            );
        }

        /// <summary>
        /// This reapplies the column formatting on every load and refresh, after the new data
        /// source is assigned, so the view has the "Recover" and "btnRecover" columns that
        /// ConfigureRecoverColumns sets up.
        /// </summary>
        protected virtual async Task LoadDataAsync()
        {
            _deletedStations = await GetFromDatabaseAsync();
            gridControl1.DataSource = _deletedStations;
            this.SetFormatting();
        }

        /// <summary>
        /// The stations deleted in the last 90 days.
        /// </summary>
        private async Task<BindingList<DeletedStationRecoveryRow>> GetFromDatabaseAsync()
        {
            try
            {
                // With no service there is nothing to query, so an empty list is returned and the
                // grid shows no rows.
                return _recoveryService == null
                    ? new BindingList<DeletedStationRecoveryRow>()
                    : await _recoveryService.GetDeletedStationsAsync();
            }
            catch (Exception ex)
            {
                // The exception stops here: the user sees its message, and an empty list comes
                // back so the grid is cleared.
                MessageBox.Show(
                    $"Error loading station data: {ex.Message}",
                    "Load Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return new BindingList<DeletedStationRecoveryRow>();
            }
        }

        /// <summary>
        /// Restores the one station, then lists what is still deleted and tells how it went.
        /// </summary>
        private async Task RestoreStation(DeletedStationRecoveryRow row)
        {
            // The service takes a list, so the single row is wrapped in one; the result carries
            // the recovered and failed counts used below.
            var result = await _recoveryService.RecoverStationsAsync(new BindingList<DeletedStationRecoveryRow> { row });
            // The grid is reloaded before the label is set, so the counts appear alongside the
            // refreshed list; e.g. one success reads "Restored 1 station(s), 0 failed".
            await LoadDataAsync();
            lblInfo.Text = $"Restored {result.RecoveredRecordCount} station(s), {result.FailedCount} failed";
        }

        private async void btnRefresh_Click(object sender, EventArgs e)
        {
            await LoadDataAsync();
        }

        private async void btnRecover_Click(object sender, EventArgs e)
        {
            // The type pattern also rejects a null focused row, such as when the grid is empty,
            // which leads to the warning instead.
            if (gvTrackChanges.GetFocusedRow() is DeletedStationRecoveryRow focusedRow)
                await RestoreStation(focusedRow);
            else
                MessageBox.Show("Please select a station to recover", "No Selection", MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
        }

        protected override void Dispose(bool disposing)
        {
            // The designer container is disposed only on an explicit dispose, not when called from
            // a finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// BeginInit and EndInit bracket the grid and view setup, and layout is suspended until
        /// every control is added; Load is wired here, so FormLoad triggers the first data fetch.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.btnRecover = new SimpleButton();
            this.gridControl1 = new GridControl();
            this.gvTrackChanges = new GridView();
            this.btnRefresh = new SimpleButton();
            this.lblInfo = new LabelControl();
            ((ISupportInitialize)this.gridControl1).BeginInit();
            ((ISupportInitialize)this.gvTrackChanges).BeginInit();
            this.SuspendLayout();
            //
            // lblInfo
            //
            this.lblInfo.Location = new Point(12, 12);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new Size(84, 13);
            this.lblInfo.TabIndex = 0;
            this.lblInfo.Text = "Deleted stations";
            //
            // gridControl1
            //
            this.gridControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left |
                                       AnchorStyles.Right;
            this.gridControl1.Location = new Point(12, 32);
            this.gridControl1.MainView = this.gvTrackChanges;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new Size(760, 380);
            this.gridControl1.TabIndex = 1;
            this.gridControl1.ViewCollection.AddRange(new BaseView[] { this.gvTrackChanges });
            //
            // gvTrackChanges
            //
            this.gvTrackChanges.GridControl = this.gridControl1;
            this.gvTrackChanges.Name = "gvTrackChanges";
            this.gvTrackChanges.OptionsView.ShowGroupPanel = false;
            //
            // btnRefresh
            //
            this.btnRefresh.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnRefresh.Location = new Point(616, 418);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new Size(75, 23);
            this.btnRefresh.TabIndex = 2;
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.Click += new EventHandler(this.btnRefresh_Click);
            //
            // btnRecover
            //
            this.btnRecover.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnRecover.Location = new Point(697, 418);
            this.btnRecover.Name = "btnRecover";
            this.btnRecover.Size = new Size(75, 23);
            this.btnRecover.TabIndex = 3;
            this.btnRecover.Text = "Recover";
            this.btnRecover.Click += new EventHandler(this.btnRecover_Click);
            //
            // VentsimNoteRecoverStations
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(784, 453);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.gridControl1);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.btnRecover);
            this.Name = "VentsimNoteRecoverStations";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Recover Stations";
            this.Load += new EventHandler(this.FormLoad);
            ((ISupportInitialize)this.gridControl1).EndInit();
            ((ISupportInitialize)this.gvTrackChanges).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    internal static class GridFormattingHelper
    {
        /// <summary>
        /// Shared palette: the back colors are light tints near white, and the fore colors are
        /// darker tones for text.
        /// </summary>
        internal static readonly Color ErrorBackColor = Color.FromArgb(255, 240, 240);
        internal static readonly Color OkBackColor = Color.FromArgb(245, 255, 245);
        internal static readonly Color NeutralBackColor = Color.FromArgb(240, 240, 240);
        internal static readonly Color ErrorForeColor = Color.FromArgb(192, 80, 77);
        internal static readonly Color OkForeColor = Color.FromArgb(84, 130, 53);
        internal static readonly Color DisabledForeColor = Color.FromArgb(128, 128, 128);
        internal static readonly Color WarningBackColor = Color.FromArgb(255, 210, 200);
        internal static readonly Color LightErrorBackColor = Color.FromArgb(255, 225, 225);
        internal static readonly Color BorderColor = Color.DarkGray;

        /// <summary>
        /// A missing "Recover" column is skipped, but a missing "btnRecover" column ends the
        /// method early. Columns must already exist in the view by these field names.
        /// </summary>
        internal static void ConfigureRecoverColumns(
            DevExpress.XtraGrid.Views.Grid.GridView gridView,
            string colIsRecoveredCaption,
            string colIsRecoveredNotCaption,
            DevExpress.Utils.ImageCollection imageCollection,
            int imageIndex,
            DevExpress.XtraEditors.Controls.ButtonPredefines recoverButton,
            DevExpress.XtraEditors.Controls.ButtonPressedEventHandler pressHandler,
            int buttonColumnWidth = 80)
        {
            var colIsRecovered = gridView.Columns["Recover"];
            if (colIsRecovered != null)
            {
                // A new check editor is created on each call, replacing whatever editor the column
                // had before.
                colIsRecovered.ColumnEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
                var repoCheck =
                    (DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit) colIsRecovered.ColumnEdit;
                // Null captions fall back to "ok" for the checked caption and "not ok" for the
                // null text.
                repoCheck.Caption = colIsRecoveredCaption ?? "ok";
                repoCheck.NullText = colIsRecoveredNotCaption ?? "not ok";
                repoCheck.Images = imageCollection;
                // The recover flag is bound as a bool. true shows checked, false shows unchecked,
                // and any other value, null included, shows NullText.
                repoCheck.ValueChecked = true;
                repoCheck.ValueUnchecked = false;
            }

            var colRecover =
                gridView.Columns["btnRecover"];
            if (colRecover == null)
            {
                return;
            }

            colRecover.ColumnEdit = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            var repoBtn = (DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit)colRecover.ColumnEdit;
            // Clearing first removes any default buttons, so the column shows only the one button
            // of the requested kind.
            repoBtn.Buttons.Clear();
            repoBtn.Buttons.Add(new EditorButton(recoverButton) { Visible = true });
            repoBtn.BorderStyle = BorderStyles.NoBorder;
            // The handler is attached to this newly created repository item, so it fires for
            // presses in any row of the column.
            repoBtn.ButtonPressed += pressHandler;
            colRecover.Width = buttonColumnWidth;
            // A fixed width keeps the button column at buttonColumnWidth, 80 by default.
            colRecover.OptionsColumn.FixedWidth = true;
        }

        /// <summary>
        /// Adds a mapping entry for every imported name that matches a lookup item by name or ID.
        /// </summary>
        internal static void PopulateMappedItems<TLookup, TId>(
            BindingList<ImportMappingSelection<TId>> allItems,
            IEnumerable<string> importedNames,
            IEnumerable<TLookup> lookupSource,
            Func<TLookup, TId> getId,
            Func<TLookup, string> getName,
            ImportMappingStatus status)
        {
            // Each imported name is compared against every lookup item, and each match adds its
            // own entry. For example, names "A" and "7" against one lookup with name "A" and ID 7
            // add two entries, both with ID 7, and a name repeated in importedNames is added
            // again.
            foreach (var name in importedNames)
            foreach (var lookup in lookupSource)
            {
                var lookupName = getName(lookup);
                // The ID is compared through its ToString form, so an imported name can match by
                // its textual ID.
                if (name == lookupName || name == getId(lookup).ToString())
                {
                    allItems.Add(new ImportMappingSelection<TId>
                    {
                        ImportedValue = name,
                        Id = getId(lookup),
                        Status = status
                    });
                }
            }
        }

        internal static void ApplyCellErrorStyle(
            DevExpress.XtraGrid.Views.Grid.GridView gridView,
            DevExpress.XtraGrid.Views.Grid.RowCellStyleEventArgs e,
            Color colorCell, Color colorLight, Color colorSubtle)
        {
        }

        internal static void HandleCellValueChanged(
            DevExpress.XtraGrid.Views.Grid.GridView gridView,
            DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e,
            System.Action updateFormIcon)
        {
        }

        internal static void InitializeGrid(
            DevExpress.XtraGrid.GridControl grid, DevExpress.XtraGrid.Views.Grid.GridView gridView)
        {
        }

        /// <summary>
        /// The header gets the warning background when hasWarnings is true and the ok background
        /// otherwise.
        /// </summary>
        internal static void SetTabHeaderColor(DevExpress.XtraTab.XtraTabPage page, bool hasWarnings, Color warningBg, Color okBg)
        {
            page.AppearanceHeader.BackColor = hasWarnings ? warningBg : okBg;
        }
    }
}
