/*
 * Shows a workspace's history through a hosted ViewHistoryControl that fills the window, with a
 * Close button below it. The two-argument constructor builds the controls and passes the data
 * access and lookups to the base form. The LoadDataAsync override then hands those same objects,
 * as the base exposes them, to the control. The Close button is also the form's CancelButton, so
 * Escape closes the form as well.
 */
using System.ComponentModel.DataAnnotations;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;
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
            if (disposing)
            {
                // The null-conditional call covers the case where InitializeComponent never ran
                // and components is still null.
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Form for viewing a workspace's audit history
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ViewHistory()
        : base(null, null)
        {
        }

        private System.ComponentModel.IContainer components = null;

        private DevExpress.XtraEditors.SimpleButton closeButton;

        #region Windows Form Designer generated code

        /// <summary>
        /// Anchored on all four sides so it grows with the window, while the Close button stays
        /// pinned to the bottom-right corner.
        /// </summary>
        private ViewHistoryControl viewHistoryControl1;

        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.viewHistoryControl1 = new ViewHistoryControl();
            this.closeButton = new DevExpress.XtraEditors.SimpleButton();
            this.SuspendLayout();
            // 
            // viewHistoryControl1
            // 
            this.viewHistoryControl1.Location = new System.Drawing.Point(0, 0);
            this.viewHistoryControl1.Size = new System.Drawing.Size(900, 520);
            this.viewHistoryControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.viewHistoryControl1.Name = "viewHistoryControl1";
            // 
            // closeButton
            // 
            this.closeButton.Location = new System.Drawing.Point(793, 528);
            this.closeButton.Size = new System.Drawing.Size(95, 25);
            this.closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.closeButton.Name = "closeButton";
            this.closeButton.Text = "Close";
            this.closeButton.Click += new EventHandler(this.CloseButton_Click);
            // 
            // ViewHistory
            // 
            this.CancelButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size(900, 582);
            this.Controls.Add(this.viewHistoryControl1);
            this.Controls.Add(this.closeButton);
            this.Name = "ViewHistory";
            this.Text = "History";
            this.ResumeLayout(false);
        }

        #endregion Windows Form Designer generated code

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override async Task LoadDataAsync()
        {
            // All loading is handed to the control, and this form keeps no data of its own.
            await viewHistoryControl1.Initialize(DataAccess, Lookups);
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            Close();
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
            InitializeComponent();
        }
        #endregion VentsimNoteForm Template Methods
    }
}
