/*
 * Dialog that either creates a user account or edits an existing one, depending on whether a user
 * model was passed in. LoadDataAsync fills the fields, from the model when editing or from the
 * current Ventsim3DModel info when adding, and enables controls by the signed-in user's admin
 * rights. On Submit, validation runs first. A new user is then registered, looked up again by
 * email and saved with its details and roles, while an existing user may first get an
 * administrator password reset before the same save. The saved model is exposed through
 * ResultDataModel.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using NLog;
using DevExpress.XtraEditors.DXErrorProvider;
using System;
using System.Collections.Generic;
using System.Linq;
using BralaNex.ColumnEditors;
using BralaNex.Constants;
using BralaNex.DataAccess;
using BralaNex.Model;
using VentsimObjects;

namespace BralaNex.EditForms
{
    public partial class EditUser : VentsimNotesForm
    {
        private System.ComponentModel.IContainer components;
        private SimpleButton btnSubmit;
        private SimpleButton btnCancel;
        private LabelControl lblUsername;
        private TextEdit txtUsername;
        private TextEdit txtPassword;
        private LabelControl lblPassword;
        private TextEdit txtEmail;
        private LabelControl lblEmailAddress;
        private TextEdit txtName;
        private LabelControl lblName;
        private LabelControl lblCompany;
        private TextEdit txtCompany;
        private CheckEdit chkRole1;
        private CheckEdit chkRole2;
        private CheckEdit chkRole3;
        private CheckEdit chkRole4;
        private CheckEdit chkRole5;
        private LabelControl lblRolesFor;
        private CheckEdit chkIsSuperuser;
        private LabelControl lblSuperuser;
        private RadioGroup cboAccountStatus;
        private TextEdit txtPhoneNumber;
        private LabelControl lblTelephone;
        private LabelControl lblAccountStatus;
        private CheckEdit chkEnabled;
        private PanelControl pnlUser;
        /// <summary>
        /// Null means the dialog is in add mode; AddUserAsync sets it to the registered user before
        /// saving, so every path into SaveUserAsync has a non-null model.
        /// </summary>
        private UserDataModel _user;

        /// <summary>
        /// The user saved by the dialog, read by the caller after an OK result.
        /// </summary>
        public UserDataModel ResultDataModel => _user;

        /// <summary>
        /// No user is passed, so _user stays null and the form opens in add mode.
        /// </summary>
        public EditUser() : base()
        {
            // Required for Designer support
            InitializeComponent();
            InitializeControls();
        }

        /// <summary>
        /// A null user gives add mode; a model gives edit mode for that user.
        /// </summary>
        public EditUser(INotesDataAccess notesDataAccess
                         , VentsimNoteLookups ventsimNoteLookups
                         , UserDataModel user = null) : base(notesDataAccess, ventsimNoteLookups)
        {
            // Required for Designer support
            InitializeComponent();
            _user = user;
            InitializeControls();
        }

        /// <summary>
        /// A call with only the two services binds to this overload rather than the one with an
        /// optional user, and the form opens in add mode.
        /// </summary>
        public EditUser(INotesDataAccess notesDataAccess
                         , VentsimNoteLookups ventsimNoteLookups
                         ) : base(notesDataAccess, ventsimNoteLookups)
        {
            // Required for Designer support
            InitializeComponent();
            InitializeControls();
        }

        /// <summary>
        /// Allows full edit and delete for any row passed to this override.
        /// </summary>
        protected override bool CanFullEditDeleteRow(TrackChangeProperties row)
        {
            return true;
        }

        /// <summary>
        /// Fills the fields and sets which controls are enabled; nothing is awaited here.
        /// </summary>
        protected override async System.Threading.Tasks.Task LoadDataAsync()
        {
            if (_user != null)
            {
                // Editing existing user
                txtName.Text = _user.Lastname;
                // txtUsername carries the first name and txtCompany the position, the same mapping
                // SaveUserAsync writes back.
                txtUsername.Text = _user.Firstname;
                txtCompany.Text = _user.Position;
                txtEmail.Text = _user.Email;

                // True only for an admin editing someone else; an admin opening their own record
                // gets false, so every text field and role box below is disabled.
                bool isAdminUser = DataAccess.UserIsAdmin && _user.Id != DataAccess.UserId;

                //Only disabled users can be enabled
                chkEnabled.Enabled = !_user.IsActive;

                //Users cannot make themselves a superuser or disable themselves
                chkIsSuperuser.Enabled = isAdminUser && !_user.Admin;
                // Shown only to an admin editing another user; its checked state below is still
                // set from IsActive.
                chkEnabled.Visible = isAdminUser;
                this.Text = "Edit User";

                chkEnabled.Checked = _user.IsActive;
                chkIsSuperuser.Checked = _user.Admin;
                // chkRole1 mirrors the Admin flag, the same flag shown by chkIsSuperuser.
                chkRole1.Checked = _user.Admin;
                chkRole2.Checked = _user.Manager;
                chkRole3.Checked = _user.VentOfficer;
                chkRole4.Checked = _user.ShiftSupervisor;
                chkRole5.Checked = _user.Viewer;

                txtName.Enabled = isAdminUser;
                txtUsername.Enabled = isAdminUser;
                txtCompany.Enabled = isAdminUser;
                txtEmail.Enabled = isAdminUser;

                //Only superusers can change the roles for other users
                chkRole1.Enabled = isAdminUser;
                chkRole2.Enabled = isAdminUser;
                chkRole3.Enabled = isAdminUser;
                chkRole4.Enabled = isAdminUser;
                chkRole5.Enabled = isAdminUser;
            }
            else
            {
                // In add mode the fields are prefilled from the open model's info.
                var username = Ventsim3DModel.Current.Info.Username;

                // A username containing the text "English" is not used as a first name; the field
                // starts empty instead.
                if (!String.IsNullOrEmpty(username) && username.Contains("English"))
                    username = "";

                txtUsername.Text = username;
                txtEmail.Text = Ventsim3DModel.Current.Info.ContactEmail;
                txtName.Text = Ventsim3DModel.Current.Info.Name;
                txtCompany.Text = Ventsim3DModel.Current.Info.Company;
                // New user
                this.Text = "New User";
                // Hidden because the add path never reads chkEnabled or sets IsActive.
                chkEnabled.Visible = false;
            }
        }

        /// <summary>
        /// The names and the email are required, as in the user model.
        /// </summary>
        private void InitializeControls()
        {
            // Only these three fields are checked by Validate at first; the password field gets
            // its rule in txtPassword_EditValueChanged.
            dxValidationProvider.SetValidationRule(txtUsername, new ConditionValidationRule { ConditionOperator = ConditionOperator.IsNotBlank, ErrorText = "First Name is required" });
            dxValidationProvider.SetValidationRule(txtName, new ConditionValidationRule { ConditionOperator = ConditionOperator.IsNotBlank, ErrorText = "Last Name is required" });
            dxValidationProvider.SetValidationRule(txtEmail, new ConditionValidationRule { ConditionOperator = ConditionOperator.IsNotBlank, ErrorText = "Email is required" });
        }

        /// <summary>
        /// Copies the form's fields and roles onto the user and saves it; the dialog's result is OK.
        /// </summary>
        private async System.Threading.Tasks.Task SaveUserAsync()
        {
            // Both the add and edit paths end here; IsModified is set on the model before it is
            // handed to ProcessChangesAsync in a list of one.
            _user.Firstname = txtUsername.Text;
            _user.Lastname = txtName.Text;
            _user.Email = txtEmail.Text;
            _user.Position = txtCompany.Text;
            _user.Admin = chkRole1.Checked;
            _user.Manager = chkRole2.Checked;
            _user.VentOfficer = chkRole3.Checked;
            _user.ShiftSupervisor = chkRole4.Checked;
            _user.Viewer = chkRole5.Checked;
            _user.IsModified = true;
            await DataAccess.ProcessChangesAsync(new List<UserDataModel> { _user });
            // Set only after the save has returned, so a caller showing the dialog modally sees OK
            // only once ProcessChangesAsync has completed.
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>
        /// Registers the account, then saves the user's details and roles on it. Submit is
        /// re-enabled only on failure; on success the form closes instead.
        /// </summary>
        private async System.Threading.Tasks.Task AddUserAsync()
        {
            // Submit stays disabled from here through registration, lookup and save.
            btnSubmit.Enabled = false;

            var username = txtUsername.Text;
            var password = txtPassword.Text;
            var email = txtEmail.Text;
            var name = txtName.Text;

            // The registration carries only the names, email and password; the position and roles
            // are written afterwards by SaveUserAsync.
            var registered = await DataAccess.UserRegistration(new RegisterRequestDto { Firstname = username, LastName = name, Email = email, Password = password });

            // A refused registration leaves the form open so the user can retry.
            if (!registered)
            {
                XtraMessageBox.Show("The user could not be registered. An account may already exist with this email.",
                   TITLE, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                btnSubmit.Enabled = true;
                return;
            }

            // Finds the new account by email, trimmed and compared without regard to case, so a
            // typed value with a trailing space and capitals still matches the stored address.
            // First throws when no user matches.
            _user = (await DataAccess.GetAllUsers(true)).First(u => string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));
            await SaveUserAsync();

            XtraMessageBox.Show(string.Format("Thank you for registering with Ventsim Plus Notes!\r\nAn email confirmation has been sent to {0}. This may take a few minutes to arrive. Please check your email inbox or junk folder and follow the directions to complete your registration.",
                                               email),
                   TITLE, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

            Close();
        }

        /// <summary>
        /// In edit mode the user is saved; otherwise the new user is registered.
        /// </summary>
        private async void btnSubmit_Click(object sender, EventArgs e)
        {
            // A failed rule stops both the add and edit paths before any call is made.
            bool isValid = dxValidationProvider.Validate();

            if (!isValid)
                return;

            if (_user == null)
            {
                await AddUserAsync();
                return;
            }

            // Only the edit path sets IsActive. chkEnabled is visible only when an admin edits
            // another user, and it is enabled only when that user was inactive.
            _user.IsActive = chkEnabled.Checked;
            // A password typed in is set on the account by an administrator's reset.
            if (!string.IsNullOrEmpty(txtPassword.Text))
                await DataAccess.AdminPasswordReset(new AdminPasswordResetDto { UserId = _user.Id, NewPassword = txtPassword.Text });
            await SaveUserAsync();
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void chkIsSuperuser_CheckedChanged(object sender, EventArgs e)
        {
            // Checking superuser checks and locks roles 1 to 3 and clears and locks roles 4 and 5.
            // Unchecking unlocks all five and clears them, so any earlier role choice is lost.
            if (chkIsSuperuser.Checked)
            {
                chkRole1.Enabled = false;
                chkRole1.Checked = true;

                chkRole2.Enabled = false;
                chkRole2.Checked = true;

                chkRole3.Enabled = false;
                chkRole3.Checked = true;

                chkRole4.Enabled = false;
                chkRole4.Checked = false;

                chkRole5.Enabled = false;
                chkRole5.Checked = false;
            }
            else
            {
                chkRole1.Enabled = true;
                chkRole1.Checked = false;

                chkRole2.Enabled = true;
                chkRole2.Checked = false;

                chkRole3.Enabled = true;
                chkRole3.Checked = false;

                chkRole4.Enabled = true;
                chkRole4.Checked = false;

                chkRole5.Enabled = true;
                chkRole5.Checked = false;
            }
        }

        private void txtPassword_EditValueChanged(object sender, EventArgs e)
        {
            // Attached on edit rather than at start, so an untouched blank password does not stop
            // Validate; once the field has been edited, the rule stays even if it is emptied
            // again.
            dxValidationProvider.SetValidationRule(this.txtPassword, NotesDataDBValidator.CreatePasswordValidationRule(null));
        }

        /// <summary>
        /// Disposes the designer components first, then the base form.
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
