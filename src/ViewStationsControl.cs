using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.Model;

namespace BralaNex
{
    /// <summary>
    /// Lists the stations with the number of records each holds; a double-click opens the station
    /// in EditStation.
    /// </summary>
    public class ViewStationsControl : UserControl
    {
        private GridControl gridControlStations;
        private GridView gridViewStations;
        private INotesDataAccess _dataAccess;
        private VentsimNoteLookups _lookups;

        public ViewStationsControl()
        {
            InitializeComponent();
            gridControlStations.ContextMenuStrip = new ContextMenuStrip();
            gridControlStations.ContextMenuStrip.Items.Add("View History", null, (s, e) => OpenStationHistory());
        }

        /// <summary>
        /// Shows the history of the focused station.
        /// </summary>
        private void OpenStationHistory()
        {
            if (!(gridViewStations.GetFocusedRow() is StationDataModel station))
                return;
            using (var history = new ViewStationHistory(_dataAccess, _lookups, station.Id, station.StationName))
                history.ShowDialog(this);
        }

        public async Task LoadStationsAsync(INotesDataAccess dataAccess, VentsimNoteLookups lookups)
        {
            _dataAccess = dataAccess;
            _lookups = lookups;
            gridControlStations.DataSource = await dataAccess.GetAllStationsWithRecordCount();
            gridViewStations.ApplyCustomGridAttributes();
            // The count is what this list adds to the station's fields.
            var columns = gridViewStations.Columns;
            columns.ColumnByFieldName(nameof(StationDataModel.RecordCount)).Visible = true;
            // Ids show as the names the lookups give them.
            columns.ColumnByFieldName(nameof(StationDataModel.MineId)).ColumnEdit = await lookups.GetMinesLookupEditor();
            columns.ColumnByFieldName(nameof(StationDataModel.GroupId)).ColumnEdit = await lookups.GetGroupsLookupEditor();
            columns.ColumnByFieldName(nameof(StationDataModel.LevelId)).ColumnEdit = await lookups.GetLevelsLookupEditor();
            columns.ColumnByFieldName(nameof(StationDataModel.RecordedById)).ColumnEdit = await lookups.GetUsersLookupEditor();
        }

        /// <summary>
        /// Opens the focused station, read again from the store, and lists the stations again
        /// when it was saved.
        /// </summary>
        private async void GridControlStations_DoubleClick(object sender, EventArgs e)
        {
            if (!(gridViewStations.GetFocusedRow() is StationDataModel row))
                return;
            var station = await _dataAccess.GetRow<StationDataModel>(row.IdString);
            using (var editStation = new EditStation(_dataAccess, _lookups, station))
            {
                if (editStation.ShowDialog(FindForm()) == DialogResult.OK)
                    await LoadStationsAsync(_dataAccess, _lookups);
            }
        }

        private void InitializeComponent()
        {
            this.gridControlStations = new GridControl();
            this.gridViewStations = new GridView();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlStations)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewStations)).BeginInit();
            this.SuspendLayout();
            // 
            // gridControlStations
            // 
            this.gridControlStations.Dock = DockStyle.Fill;
            this.gridControlStations.MainView = this.gridViewStations;
            this.gridControlStations.Name = "gridControlStations";
            this.gridControlStations.DoubleClick += new EventHandler(this.GridControlStations_DoubleClick);
            // 
            // gridViewStations
            // 
            this.gridViewStations.Name = "gridViewStations";
            this.gridViewStations.OptionsBehavior.Editable = false;
            this.gridViewStations.OptionsView.ShowGroupPanel = false;
            // 
            // ViewStationsControl
            // 
            this.Controls.Add(this.gridControlStations);
            this.Name = "ViewStationsControl";
            this.Size = new System.Drawing.Size(600, 300);
            ((System.ComponentModel.ISupportInitialize)(this.gridControlStations)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewStations)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
