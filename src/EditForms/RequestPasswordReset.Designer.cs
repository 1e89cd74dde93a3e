using DevExpress.XtraEditors.DXErrorProvider;

namespace BralaNex.EditForms
{
    partial class RequestPasswordReset
    {
        private DXValidationProvider dxValidationProvider;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            var usernameRule = new ConditionValidationRule();
            this.lblHeader = new DevExpress.XtraEditors.LabelControl();
            this.lblInstructions = new DevExpress.XtraEditors.LabelControl();
            this.lblUsername = new DevExpress.XtraEditors.LabelControl();
            this.txtUsername = new DevExpress.XtraEditors.TextEdit();
            this.btnSubmit = new DevExpress.XtraEditors.SimpleButton();
            this.btnLogin = new DevExpress.XtraEditors.SimpleButton();
            this.dxValidationProvider = new DXValidationProvider(this.components);
            this.SuspendLayout();
            // 
            // lblHeader
            // 
            this.lblHeader.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.lblHeader.Location = new System.Drawing.Point(12, 12);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Text = "Forgotten your password?";
            // 
            // lblInstructions
            // 
            this.lblInstructions.AutoSize = false;
            this.lblInstructions.Location = new System.Drawing.Point(12, 40);
            this.lblInstructions.Name = "lblInstructions";
            this.lblInstructions.Size = new System.Drawing.Size(360, 32);
            this.lblInstructions.Text = "Enter the email address of your account. An email with a link to reset your password will be sent to it.";
            // 
            // lblUsername
            // 
            this.lblUsername.Location = new System.Drawing.Point(12, 85);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Text = "Email";
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new System.Drawing.Point(80, 82);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(292, 20);
            this.txtUsername.TabIndex = 0;
            usernameRule.ConditionOperator = ConditionOperator.IsNotBlank;
            usernameRule.ErrorText = "Enter your email address";
            this.dxValidationProvider.SetValidationRule(this.txtUsername, usernameRule);
            // 
            // btnSubmit
            // 
            this.btnSubmit.Location = new System.Drawing.Point(196, 118);
            this.btnSubmit.Name = "btnSubmit";
            this.btnSubmit.Size = new System.Drawing.Size(85, 25);
            this.btnSubmit.TabIndex = 1;
            this.btnSubmit.Text = "Submit";
            this.btnSubmit.Click += new System.EventHandler(this.btnSubmit_Click);
            // 
            // btnLogin
            // 
            this.btnLogin.Location = new System.Drawing.Point(287, 118);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(85, 25);
            this.btnLogin.TabIndex = 2;
            this.btnLogin.Text = "Back to Login";
            this.btnLogin.Click += new System.EventHandler(this.BtnLogin_Click);
            // 
            // RequestPasswordReset
            // 
            this.AcceptButton = this.btnSubmit;
            this.ClientSize = new System.Drawing.Size(400, 155);
            this.Controls.Add(this.lblHeader);
            this.Controls.Add(this.lblInstructions);
            this.Controls.Add(this.lblUsername);
            this.Controls.Add(this.txtUsername);
            this.Controls.Add(this.btnSubmit);
            this.Controls.Add(this.btnLogin);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "RequestPasswordReset";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Reset Password";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
