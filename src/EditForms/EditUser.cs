using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using NLog;
using System;
using BralaNex.ColumnEditors;
using BralaNex.Constants;
using BralaNex.DataAccess;
using BralaNex.DataManagement.Api;
using BralaNex.Helpers;
using BralaNex.Model;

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

        public EditUser() : base()
        {
            // Required for Designer support
            InitializeComponent();
        }

        /// <summary>
        /// Passing a user opens the form in edit mode; null, the default, opens it for
        /// registration.
        /// </summary>
        public EditUser(INotesDataAccess notesDataAccess
                         , VentsimNoteLookups ventsimNoteLookups
                         , UserDataModel user = null) : base(notesDataAccess, ventsimNoteLookups)
        {
            // Required for Designer support
            InitializeComponent();
            _user = user;
        }

        /// <summary>
        /// Without a user, _user is never assigned, so LoadDataAsync always takes the new-user
        /// branch.
        /// </summary>
        public EditUser(INotesDataAccess notesDataAccess
                         , VentsimNoteLookups ventsimNoteLookups
                         ) : base(notesDataAccess, ventsimNoteLookups)
        {
            // Required for Designer support
            InitializeComponent();
        }

        /// <summary>
        /// Always allows full edit and delete, whatever the row.
        /// </summary>
        protected override bool CanFullEditDeleteRow(TrackChangeProperties row)
        {
            return true;
        }

        protected override async System.Threading.Tasks.Task LoadDataAsync()
        {
            if (_user != null)
            {
                // Editing existing user
                txtName.Text = _user.Name;
                txtUsername.Text = _user.Username;
                txtCompany.Text = _user.CompanyName;
                txtEmail.Text = _user.ContactEmail;
                txtPhoneNumber.Text = _user.ContactPhone;

                // True only when the current user is a superuser editing someone else; this one
                // flag gates every detail and role field below.
                bool isAdminUser = _currentUser.IsSuperuser && _user.UserId != _currentUser.UserId;

                //Only disabled users can be enabled
                chkEnabled.Enabled = !_user.Enabled;

                //Users cannot make themselves a superuser or disable themselves
                chkIsSuperuser.Enabled = isAdminUser && !_user.IsSuperuser;
                chkEnabled.Visible = isAdminUser;
                this.Text = "Edit User";

                chkEnabled.Checked = _user.Enabled;
                chkIsSuperuser.Checked = _user.IsSuperuser;
                // EditValue takes the stored account state directly, so it must match a value in
                // the radio group's items.
                cboAccountStatus.EditValue = _user.AccountState;

                txtName.Enabled = isAdminUser;
                txtUsername.Enabled = isAdminUser;
                txtCompany.Enabled = isAdminUser;
                txtEmail.Enabled = isAdminUser;
                txtPhoneNumber.Enabled = isAdminUser;

                //Only superusers can change the roles for other users
                chkRole1.Enabled = isAdminUser;
                chkRole2.Enabled = isAdminUser;
                chkRole3.Enabled = isAdminUser;
                chkRole4.Enabled = isAdminUser;
                chkRole5.Enabled = isAdminUser;
            }
            else
            {
                // Registration pre-fills from the current model's info fields.
                var username = Ventsim3DModel.Current.Info.Username;

                // A username containing "English" is cleared so it is not offered as the new
                // account name.
                if (!String.IsNullOrEmpty(username) && username.Contains("English"))
                    username = "";

                txtUsername.Text = username;
                txtEmail.Text = Ventsim3DModel.Current.Info.ContactEmail;
                txtPhoneNumber.Text = Ventsim3DModel.Current.Info.Telephone;
                txtName.Text = Ventsim3DModel.Current.Info.Name;
                txtCompany.Text = Ventsim3DModel.Current.Info.Company;
                // New accounts start on the first account-status option.
                cboAccountStatus.SelectedIndex = 0;
                // New user
                this.Text = "New User";
                chkEnabled.Visible = false;
            }
        }

        private void InitializeControls()
        {
        }

        private void InitializeService()
        {
            _notesApiHelper = new NotesApiHelper();
        }

        /// <summary>
        /// Submit is re-enabled only on failure; on success the form closes instead.
        /// </summary>
        private async System.Threading.Tasks.Task AddUserAsync()
        {
            btnSubmit.Enabled = false;

            var username = txtUsername.Text;
            var password = txtPassword.Text;
            var email = txtEmail.Text;
            var language = _uiStringsHelper.CultureName;
            var name = txtName.Text;
            var company = txtCompany.Text;
            // The model's unit-conversion flag is sent as the user's metric preference.
            var metric = Ventsim3DModel.Current.Nodes.ApplyUnitConversion;

            var user = await _notesApiHelper.SubscribeUserAsync(username, password, email, language, name, company, metric);

            // A null user means registration failed; the form stays open so the user can retry.
            if (user == null)
            {
                btnSubmit.Enabled = true;
                return;
            }

            XtraMessageBox.Show(string.Format("Thank you for registering with Ventsim Plus Notes!\r\nAn email confirmation has been sent to {0}. This may take a few minutes to arrive. Please check your email inbox or junk folder and follow the directions to complete your registration.",
                                               email),
                   TITLE, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

            Close();
        }

        /// <summary>
        /// Every submit calls AddUserAsync, in edit mode as well as for registration.
        /// </summary>
        private async void btnSubmit_Click(object sender, EventArgs e)
        {
            bool isValid = dxValidationProvider.Validate();

            if (!isValid)
                return;

            await AddUserAsync();
        }

        /// <summary>
        /// Checking superuser forces roles 1-3 on and 4-5 off, then locks all five. Unchecking
        /// unlocks them and clears all five, so earlier role choices are lost either way.
        /// </summary>
        private void chkIsSuperuser_CheckedChanged(object sender, EventArgs e)
        {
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

        /// <summary>
        /// Replaces the password rule on every edit; null is passed to the rule factory each time.
        /// </summary>
        private void txtPassword_EditValueChanged(object sender, EventArgs e)
        {
            dxValidationProvider.SetValidationRule(this.txtPassword, NotesDataDBValidator.CreatePasswordValidationRule(null));
        }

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
