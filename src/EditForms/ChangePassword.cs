/*
 * Dialog that lets the signed-in user change their own password. Submit runs the form's validation
 * provider, then sends the current and new password in one request through the inherited data
 * access. On success a message is shown and the form closes; on failure a warning is shown and the
 * form stays open for another try. The Submit button is disabled while the request is pending.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using System;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;

namespace BralaNex.EditForms
{
    public partial class ChangePassword : VentsimNotesForm
    {
        private System.ComponentModel.IContainer components;
        private SimpleButton btnSubmit;
        private SimpleButton btnCancel;
        private TextEdit txtCurrentPassword;
        private LabelControl lblCurrentPassword;
        private LabelControl lblNewPassword;
        private TextEdit txtNewPassword;
        private TextEdit txtConfirmNewPassword;
        private LabelControl lblConfirmNewPassword;

        public ChangePassword() : base()
        {
            // Required for Designer support
            InitializeComponent();
        }

        public ChangePassword(INotesDataAccess notesDataAccess
                              , VentsimNoteLookups ventsimNoteLookups
                              ) : base(notesDataAccess, ventsimNoteLookups)
        {
            // Required for Designer support
            InitializeComponent();
        }

        /// <summary>
        /// Reads both password fields before disabling Submit, awaits the change call and reports
        /// the outcome in a message box titled with the inherited TITLE.
        /// </summary>
        private async System.Threading.Tasks.Task ChangePasswordAsync()
        {
            string password = txtCurrentPassword.Text;
            string newPassword = txtNewPassword.Text;

            // Disabled for the duration of the await so a second click cannot send a second
            // request.
            btnSubmit.Enabled = false;

            bool success = await DataAccess.ChangeMyPassword(new SelfPasswordChangeDto { CurrentPassword = password, NewPassword = newPassword });

            if (success)
            {
                XtraMessageBox.Show("Your password has been changed!",
                   TITLE, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

                Close();
            }
            else
            {
                XtraMessageBox.Show("Your password could not be changed. Please check your current password.",
                   TITLE, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }

            // Reached on both outcomes, so after a refused change the user can edit the fields and
            // submit again.
            btnSubmit.Enabled = true;
        }

        private async void btnSubmit_Click(object sender, EventArgs e)
        {
            // When any rule registered on dxValidationProvider fails, the handler returns before
            // any request is made.
            bool isFormValid = dxValidationProvider.Validate();

            if (!isFormValid)
                return;

            await ChangePasswordAsync();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Releases the components container only on an explicit dispose, then lets the base form
        /// release the rest.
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
