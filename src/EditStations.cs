/*
 * Edits stations through a single ViewStationsControl. The form keeps no data of its own: when
 * LoadDataAsync runs, it hands the base form's data access and lookups to the control, which loads
 * and shows the stations.
 */
using System;
using System.Threading.Tasks;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.EditForms;

namespace BralaNex
{
    public class EditStations : VentsimNotesForm
    {
        public EditStations()
        {
            InitializeComponent();
        }

        public EditStations(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups)
            : base(notesDataAccess, ventsimNoteLookups)
        {
            InitializeComponent();
        }

        protected override async Task LoadDataAsync()
        {
            await viewStationsControl1.LoadStationsAsync(DataAccess, Lookups);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.viewStationsControl1 = new ViewStationsControl();
            ((System.ComponentModel.ISupportInitialize)(this.navCountSpin.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // viewStationsControl1
            // 
            this.viewStationsControl1.Location = new System.Drawing.Point(11, 32);
            this.viewStationsControl1.Name = "viewStationsControl1";
            this.viewStationsControl1.Size = new System.Drawing.Size(971, 374);
            this.viewStationsControl1.TabIndex = 0;
            // 
            // EditStations
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1014, 449);
            this.Controls.Add(this.viewStationsControl1);
            this.Name = "EditStations";
            this.Text = "Edit Stations";
            this.Controls.SetChildIndex(this.viewStationsControl1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.navCountSpin.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private ViewStationsControl viewStationsControl1;
    }
}
