using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using BralaNex.DataAccess;
using BralaNex.Model;

namespace BralaNex
{
    /// <summary>
    /// Lists the stations with the number of records each holds.
    /// </summary>
    public class ViewStationsControl : UserControl
    {
        private GridControl gridControlStations;
        private GridView gridViewStations;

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
            using (var history = new ViewStationHistory(VentsimNote.GetNotesDataAccess(), VentsimNote.GetVentsimNoteLookups(), station.Id, station.StationName))
                history.ShowDialog(this);
        }

        public async Task LoadStationsAsync(INotesDataAccess dataAccess)
        {
            gridControlStations.DataSource = await dataAccess.GetAllStationsWithRecordCount();
            gridViewStations.ApplyCustomGridAttributes();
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
