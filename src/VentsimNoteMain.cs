using System;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.EditForms;

namespace BralaNex
{
    public partial class VentsimNoteMain : VentsimNotesForm
    {
        /// <summary>
        /// Both dependencies are stored only after InitializeComponent and the timer hookups.
        /// </summary>
        public VentsimNoteMain(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups)
        {
            InitializeComponent();
            timerData.Tick += new System.EventHandler(timerData_Tick);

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
    }
}
