/*
 * A resizable dialog that hosts one ViewStationHistoryControl for a given station id and name. The
 * constructor stores the id and name and sizes the form. LoadDataAsync builds a new control, docks
 * it to fill the form, adds it and awaits its Initialize with the shared data access and lookups.
 * Any failure there is logged, and the dialog closes with a Cancel result.
 */
namespace BralaNex
{
    using DevExpress.Utils;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.XtraLayout;
    using DevExpress.XtraLayout.Utils;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using BralaNex.ColumnEditors;
    using BralaNex.DataAccess;
    using BralaNex.EditForms;
    using BralaNex.Model;
    using BralaNex.Utils;

    /// <summary>
    /// Dialog form for showing a single station's detailed history
    /// </summary>
    public class ViewStationHistory : VentsimNotesForm
    {
        private readonly int _stationId;
        private readonly string _stationName;
        private System.ComponentModel.IContainer components = null;
        private ViewStationHistoryControl viewStationHistoryControl;

        /// <summary>
        /// Leaves the station id at 0 and the name null, and does not run InitializeComponent.
        /// </summary>
        public ViewStationHistory()
        {
            this.Text = "Station History";
            this.Size = new Size(900, 600);
        }

        public ViewStationHistory(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups, int stationId, string stationName) : base(notesDataAccess, ventsimNoteLookups)
        {
            _stationId = stationId;
            _stationName = stationName;
            
            InitializeComponent();
            
            // Set up the ViewStationHistoryControl style with increased size
            this.Text = $"Station History: {_stationName ?? $"ID {_stationId}"}";
            // Set after InitializeComponent, so these values replace its smaller designer size.
            this.Size = new Size(1200, 800);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.MinimumSize = new Size(1000, 700);
            // Do not center on screen - let StartPosition = CenterParent handle placement
        }

        protected override async Task LoadDataAsync()
        {
            try
            {
                // Remove existing controls if they exist
                if (viewStationHistoryControl != null)
                {
                    // A second load removes and disposes the earlier control first, so only one
                    // history control stays on the form.
                    this.Controls.Remove(viewStationHistoryControl);
                    viewStationHistoryControl.Dispose();
                }

                // Create and configure the ViewStationHistoryControl
                viewStationHistoryControl = new ViewStationHistoryControl
                {
                    Dock = DockStyle.Fill,
                };

                // Add the control to the form
                this.Controls.Add(viewStationHistoryControl);
                // The control is added before Initialize is awaited, so it is already on the form
                // while its data loads.
                await viewStationHistoryControl.Initialize(DataAccess, Lookups, _stationId, _stationName);
                
                Logger.Debug($"Created ViewStationHistoryControl for StationId: {_stationId}");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Error loading station history data for StationId: {_stationId}");
                // Cancel is set before Close so the caller of ShowDialog sees the failure.
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                viewStationHistoryControl?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // ViewStationHistory
            // 
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(868, 472);
            Name = "ViewStationHistory";
            ResumeLayout(false);
        }
    }
}
