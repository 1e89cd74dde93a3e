using System;
using System.Threading.Tasks;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.EditForms;

namespace BralaNex
{
    public partial class VentsimNoteMain : VentsimNotesForm
    {
        /// <summary>
        /// The last user's edit shown on the form, and the one waiting for timerDisableLastUser.
        /// </summary>
        private string MainFormLastEditUse = "";
        private string MainFormLastEditTemp = "";

        public VentsimNoteLookups VentsimNoteLookups { get; }

        public INotesDataAccess NotesDataAccess { get; }

        /// <summary>
        /// Both dependencies are stored only after InitializeComponent and the timer hookups.
        /// </summary>
        public VentsimNoteMain(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups)
            : base(notesDataAccess, ventsimNoteLookups)
        {
            InitializeComponent();
            timerData.Tick += new System.EventHandler(timerData_Tick);
            xtraTabControl1.SelectedPageChanged += async (s, e) => await LoadDataAsync();

            // When this timer fires, the value held in MainFormLastEditTemp moves into
            // MainFormLastEditUse, the temp is cleared, and the timer switches itself off so the
            // swap runs once.
            timerDisableLastUser.Tick += (s, e) =>
            {
                this.MainFormLastEditUse = this.MainFormLastEditTemp;
                this.MainFormLastEditTemp = "";
                timerDisableLastUser.Enabled = false;
            };

            VentsimNoteLookups = ventsimNoteLookups;
            NotesDataAccess = notesDataAccess;
        }

        /// <summary>
        /// The Data tab lists the stations with their record counts; the Audit tab lists the
        /// history report while it is the tab shown.
        /// </summary>
        protected override async Task LoadDataAsync()
        {
            await planeAndStationGridControl1.LoadStationsAsync(DataAccess, Lookups);
            if (xtraTabControl1.SelectedTabPage == AuditTab)
                await auditTrail.Initialize(DataAccess, Lookups);
        }

        /// <summary>
        /// Reloads the window's data at each tick.
        /// </summary>
        private async void timerData_Tick(object sender, EventArgs e)
        {
            await LoadDataAsync();
        }

    }
}
