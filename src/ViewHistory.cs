using System.ComponentModel.DataAnnotations;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.Model;
using BralaNex.Utils;
using File = System.IO.File;
using StreamReader = System.IO.StreamReader;

namespace BralaNex
{
    /// <summary>
    /// Form for viewing a workspace's audit history
    /// </summary>
    public class ViewHistory : BralaNex.EditForms.VentsimNotesForm
    {
        /// <summary>
        /// Cleans up any resources being used
        /// </summary>
        ///
        /// <param name="disposing">Flag to indicate if the object should be disposed of the resources.</param>
        protected override void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Form for viewing a workspace's audit history
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ViewHistory()
        : base(null, null)
        {
        }

        /// <summary>
        /// Holds designer-created components so Dispose can release them with the form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private DevExpress.XtraEditors.SimpleButton closeButton;

        #region Windows Form Designer generated code

        /// <summary>
        /// Hosted control that displays the history entries.
        /// </summary>
        private ViewHistoryControl viewHistoryControl1;

        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
        }

        #endregion Windows Form Designer generated code

        /// <summary>
        /// NoInlining keeps this method as a separate frame in stack traces.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override async Task LoadDataAsync()
        {
        }

        /// <summary>
        /// Called by the base form during load; data retrieval is kept in LoadDataAsync.
        /// </summary>
        protected override async Task OnFormLoadAsync()
        {
        }

        /// <summary>
        /// Closes this form only; the history is read-only, so nothing is saved.
        /// </summary>
        private void CloseButton_Click(object sender, EventArgs e)
        {
        }

        #region VentsimNoteForm Template Methods

        /// <summary>
        /// Form for viewing a workspace's audit history
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ViewHistory(INotesDataAccess notesDataAccess, VentsimNoteLookups
            ventsimNoteLookups)
                        : base(notesDataAccess, ventsimNoteLookups)
        {
        }
        #endregion VentsimNoteForm Template Methods
    }
}
