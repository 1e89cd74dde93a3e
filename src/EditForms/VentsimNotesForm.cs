using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using ChasmCommon.Data;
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
    /// Base form for editing windows. It holds the data access, lookups, validation helper and
    /// progress handling that derived forms share.
    /// </summary>
    public class VentsimNotesForm : System.Windows.Forms.Form
    {
        #region Private Fields and Variables

        /// <summary>
        /// One logger is shared by every instance and every derived form.
        /// </summary>
        protected static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        protected readonly BindingSource BindingSource;
        protected readonly VentsimNoteLookups Lookups;
        protected readonly INotesDataAccess DataAccess;
        protected DataGridValidationHelper ValidationHelper;

        private readonly ProgressController _progressController;

        private System.ComponentModel.IContainer components;

        #endregion

        #region Constructors

        /// <summary>
        /// This constructor leaves DataAccess and Lookups null. Loading code that uses them needs
        /// the other constructor.
        /// </summary>
        public VentsimNotesForm()
        {
        }

        public VentsimNotesForm(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups)
        {
            DataAccess = notesDataAccess;
            Lookups = ventsimNoteLookups;
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// async void handler: exceptions from loading are raised on the UI synchronization
        /// context, not returned to a caller.
        /// </summary>
        private async void VentsimNotesForm_Shown(object sender, EventArgs e)
        {
            await OnFormLoadAsync();
        }

        #endregion

        #region Utility Methodss
        protected void SetFormatting()
        {

        }


        #endregion

        #region Private Methods
        /// <summary>
        /// Startup hook. The base version only loads data, so overriding without awaiting
        /// LoadDataAsync skips the initial load.
        /// </summary>
        protected virtual async Task OnFormLoadAsync()
        {
            await LoadDataAsync();
        }

        /// <summary>
        /// Derived forms override this to fill and bind their grids. The base version does nothing.
        /// </summary>
        protected virtual async Task LoadDataAsync()
        {
        }
        /// <summary>
        /// Derived forms decide per row whether full edit or delete is allowed. The base default
        /// allows it for every row.
        /// </summary>
        protected virtual bool CanFullEditDeleteRow(TrackChangeProperties row)
        {
            return true;
        }
        #endregion

        #region Progress Handling
        /// <summary>
        /// delayMs defaults to 250. Callers such as the save path pass a shorter value.
        /// </summary>
        protected void ShowProgress(string caption = "Loading Data...",
            string description = "Please wait...", int delayMs = 250)
        {
        }

        protected void CloseProgress()
        {
        }
        #endregion

        #region Button Column Creation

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
        }
        #endregion

        #region Disposal
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }


}
