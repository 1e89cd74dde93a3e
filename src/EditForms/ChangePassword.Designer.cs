using DevExpress.XtraEditors.DXErrorProvider;

namespace BralaNex.EditForms
{
    partial class ChangePassword
    {
        private DXValidationProvider dxValidationProvider;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            var currentPasswordRule = new ConditionValidationRule();
            var newPasswordRule = new ConditionValidationRule();
            var confirmPasswordRule = new CompareAgainstControlValidationRule();
            this.lblCurrentPassword = new DevExpress.XtraEditors.LabelControl();
            this.txtCurrentPassword = new DevExpress.XtraEditors.TextEdit();
            this.lblNewPassword = new DevExpress.XtraEditors.LabelControl();
            this.txtNewPassword = new DevExpress.XtraEditors.TextEdit();
            this.lblConfirmNewPassword = new DevExpress.XtraEditors.LabelControl();
            this.txtConfirmNewPassword = new DevExpress.XtraEditors.TextEdit();
            this.btnSubmit = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.dxValidationProvider = new DXValidationProvider(this.components);
            this.SuspendLayout();
            // 
            // lblCurrentPassword
            // 
            this.lblCurrentPassword.Location = new System.Drawing.Point(12, 15);
            this.lblCurrentPassword.Name = "lblCurrentPassword";
            this.lblCurrentPassword.Text = "Current password";
            // 
            // txtCurrentPassword
            // 
            this.txtCurrentPassword.Location = new System.Drawing.Point(150, 12);
            this.txtCurrentPassword.Name = "txtCurrentPassword";
            this.txtCurrentPassword.Properties.UseSystemPasswordChar = true;
            this.txtCurrentPassword.Size = new System.Drawing.Size(220, 20);
            this.txtCurrentPassword.TabIndex = 0;
            currentPasswordRule.ConditionOperator = ConditionOperator.IsNotBlank;
            currentPasswordRule.ErrorText = "Enter your current password";
            this.dxValidationProvider.SetValidationRule(this.txtCurrentPassword, currentPasswordRule);
            // 
            // lblNewPassword
            // 
            this.lblNewPassword.Location = new System.Drawing.Point(12, 45);
            this.lblNewPassword.Name = "lblNewPassword";
            this.lblNewPassword.Text = "New password";
            // 
            // txtNewPassword
            // 
            this.txtNewPassword.Location = new System.Drawing.Point(150, 42);
            this.txtNewPassword.Name = "txtNewPassword";
            this.txtNewPassword.Properties.UseSystemPasswordChar = true;
            this.txtNewPassword.Size = new System.Drawing.Size(220, 20);
            this.txtNewPassword.TabIndex = 1;
            newPasswordRule.ConditionOperator = ConditionOperator.IsNotBlank;
            newPasswordRule.ErrorText = "Enter a new password";
            this.dxValidationProvider.SetValidationRule(this.txtNewPassword, newPasswordRule);
            // 
            // lblConfirmNewPassword
            // 
            this.lblConfirmNewPassword.Location = new System.Drawing.Point(12, 75);
            this.lblConfirmNewPassword.Name = "lblConfirmNewPassword";
            this.lblConfirmNewPassword.Text = "Confirm new password";
            // 
            // txtConfirmNewPassword
            // 
            this.txtConfirmNewPassword.Location = new System.Drawing.Point(150, 72);
            this.txtConfirmNewPassword.Name = "txtConfirmNewPassword";
            this.txtConfirmNewPassword.Properties.UseSystemPasswordChar = true;
            this.txtConfirmNewPassword.Size = new System.Drawing.Size(220, 20);
            this.txtConfirmNewPassword.TabIndex = 2;
            confirmPasswordRule.Control = this.txtNewPassword;
            confirmPasswordRule.CompareControlOperator = CompareControlOperator.Equals;
            confirmPasswordRule.ErrorText = "The passwords do not match";
            this.dxValidationProvider.SetValidationRule(this.txtConfirmNewPassword, confirmPasswordRule);
            // 
            // btnSubmit
            // 
            this.btnSubmit.Location = new System.Drawing.Point(214, 110);
            this.btnSubmit.Name = "btnSubmit";
            this.btnSubmit.Size = new System.Drawing.Size(75, 25);
            this.btnSubmit.TabIndex = 3;
            this.btnSubmit.Text = "Submit";
            this.btnSubmit.Click += new System.EventHandler(this.btnSubmit_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(295, 110);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // ChangePassword
            // 
            this.AcceptButton = this.btnSubmit;
            this.ClientSize = new System.Drawing.Size(400, 147);
            this.Controls.Add(this.lblCurrentPassword);
            this.Controls.Add(this.txtCurrentPassword);
            this.Controls.Add(this.lblNewPassword);
            this.Controls.Add(this.txtNewPassword);
            this.Controls.Add(this.lblConfirmNewPassword);
            this.Controls.Add(this.txtConfirmNewPassword);
            this.Controls.Add(this.btnSubmit);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ChangePassword";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Change Password";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
