/*
 * Dialog that asks the server to email a password reset to an address typed into the username
 * field. Submit validates the form, sends the address with Submit disabled, and reports success or
 * failure in a message box. The form stays open either way and closes only through the Login
 * button.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using NLog;
using System;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;

namespace BralaNex.EditForms
{
    public partial class RequestPasswordReset : VentsimNotesForm
    {
        private System.ComponentModel.IContainer components;
        private SimpleButton btnSubmit;
        private SimpleButton btnLogin;
        private TextEdit txtUsername;
        private LabelControl lblUsername;
        private LabelControl lblInstructions;
        private LabelControl lblHeader;

        public RequestPasswordReset() : base()
        {
            // Required for Designer support
            InitializeComponent();
        }

        public RequestPasswordReset(INotesDataAccess notesDataAccess
                                    , VentsimNoteLookups ventsimNoteLookups
                                    ) : base(notesDataAccess, ventsimNoteLookups)
        {
            // Required for Designer support
            InitializeComponent();
        }

        /// <summary>
        /// The text in txtUsername is sent as the request's Email without trimming.
        /// </summary>
        private async System.Threading.Tasks.Task RequestResetCode()
        {
            string username = txtUsername.Text;

            // Disabled while the request is pending so repeated clicks cannot send more than one
            // request at a time.
            btnSubmit.Enabled = false;

            bool success = await DataAccess.RequestPasswordReset(new PasswordResetRequestDto { Email = username });

            if (success)
            {
                XtraMessageBox.Show("A password reset email has been sent. Please check your inbox. You may close this form once you have received it.",
                   TITLE, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
            else
            {
                XtraMessageBox.Show("No password reset email could be sent to this address.",
                   TITLE, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }

            // Re-enabled after both outcomes, so the user can request another email.
            btnSubmit.Enabled = true;
        }

        private async void btnSubmit_Click(object sender, EventArgs e)
        {
            // When a rule registered on dxValidationProvider fails, no request is sent.
            bool isFormValid = dxValidationProvider.Validate();

            if (!isFormValid)
                return;

            await RequestResetCode();
        }

        private void BtnLogin_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Disposes the designer components only on an explicit dispose, before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
