using DevExpress.XtraEditors.DXErrorProvider;

namespace BralaNex.EditForms
{
    partial class EditUser
    {
        private DXValidationProvider dxValidationProvider;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pnlUser = new DevExpress.XtraEditors.PanelControl();
            this.lblUsername = new DevExpress.XtraEditors.LabelControl();
            this.txtUsername = new DevExpress.XtraEditors.TextEdit();
            this.lblName = new DevExpress.XtraEditors.LabelControl();
            this.txtName = new DevExpress.XtraEditors.TextEdit();
            this.lblEmailAddress = new DevExpress.XtraEditors.LabelControl();
            this.txtEmail = new DevExpress.XtraEditors.TextEdit();
            this.lblPassword = new DevExpress.XtraEditors.LabelControl();
            this.txtPassword = new DevExpress.XtraEditors.TextEdit();
            this.lblCompany = new DevExpress.XtraEditors.LabelControl();
            this.txtCompany = new DevExpress.XtraEditors.TextEdit();
            this.lblSuperuser = new DevExpress.XtraEditors.LabelControl();
            this.chkIsSuperuser = new DevExpress.XtraEditors.CheckEdit();
            this.chkEnabled = new DevExpress.XtraEditors.CheckEdit();
            this.lblRolesFor = new DevExpress.XtraEditors.LabelControl();
            this.chkRole1 = new DevExpress.XtraEditors.CheckEdit();
            this.chkRole2 = new DevExpress.XtraEditors.CheckEdit();
            this.chkRole3 = new DevExpress.XtraEditors.CheckEdit();
            this.chkRole4 = new DevExpress.XtraEditors.CheckEdit();
            this.chkRole5 = new DevExpress.XtraEditors.CheckEdit();
            this.btnSubmit = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.dxValidationProvider = new DXValidationProvider(this.components);
            this.pnlUser.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblUsername
            // 
            this.lblUsername.Location = new System.Drawing.Point(10, 12);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Text = "First name";
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new System.Drawing.Point(110, 9);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(260, 20);
            this.txtUsername.TabIndex = 0;
            // 
            // lblName
            // 
            this.lblName.Location = new System.Drawing.Point(10, 40);
            this.lblName.Name = "lblName";
            this.lblName.Text = "Last name";
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(110, 37);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(260, 20);
            this.txtName.TabIndex = 1;
            // 
            // lblEmailAddress
            // 
            this.lblEmailAddress.Location = new System.Drawing.Point(10, 68);
            this.lblEmailAddress.Name = "lblEmailAddress";
            this.lblEmailAddress.Text = "Email";
            // 
            // txtEmail
            // 
            this.txtEmail.Location = new System.Drawing.Point(110, 65);
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.Size = new System.Drawing.Size(260, 20);
            this.txtEmail.TabIndex = 2;
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new System.Drawing.Point(10, 96);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Text = "Password";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(110, 93);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Properties.UseSystemPasswordChar = true;
            this.txtPassword.Size = new System.Drawing.Size(260, 20);
            this.txtPassword.TabIndex = 3;
            this.txtPassword.EditValueChanged += new System.EventHandler(this.txtPassword_EditValueChanged);
            // 
            // lblCompany
            // 
            this.lblCompany.Location = new System.Drawing.Point(10, 124);
            this.lblCompany.Name = "lblCompany";
            this.lblCompany.Text = "Position";
            // 
            // txtCompany
            // 
            this.txtCompany.Location = new System.Drawing.Point(110, 121);
            this.txtCompany.Name = "txtCompany";
            this.txtCompany.Size = new System.Drawing.Size(260, 20);
            this.txtCompany.TabIndex = 4;
            // 
            // lblSuperuser
            // 
            this.lblSuperuser.Location = new System.Drawing.Point(10, 152);
            this.lblSuperuser.Name = "lblSuperuser";
            this.lblSuperuser.Text = "Superuser";
            // 
            // chkIsSuperuser
            // 
            this.chkIsSuperuser.Location = new System.Drawing.Point(110, 149);
            this.chkIsSuperuser.Name = "chkIsSuperuser";
            this.chkIsSuperuser.Size = new System.Drawing.Size(110, 20);
            this.chkIsSuperuser.TabIndex = 5;
            this.chkIsSuperuser.CheckedChanged += new System.EventHandler(this.chkIsSuperuser_CheckedChanged);
            // 
            // chkEnabled
            // 
            this.chkEnabled.Location = new System.Drawing.Point(240, 149);
            this.chkEnabled.Name = "chkEnabled";
            this.chkEnabled.Properties.Caption = "Enabled";
            this.chkEnabled.Size = new System.Drawing.Size(130, 20);
            this.chkEnabled.TabIndex = 6;
            // 
            // lblRolesFor
            // 
            this.lblRolesFor.Location = new System.Drawing.Point(10, 180);
            this.lblRolesFor.Name = "lblRolesFor";
            this.lblRolesFor.Text = "Roles";
            // 
            // chkRole1
            // 
            this.chkRole1.Location = new System.Drawing.Point(110, 177);
            this.chkRole1.Name = "chkRole1";
            this.chkRole1.Properties.Caption = "Admin";
            this.chkRole1.Size = new System.Drawing.Size(125, 20);
            this.chkRole1.TabIndex = 7;
            // 
            // chkRole2
            // 
            this.chkRole2.Location = new System.Drawing.Point(240, 177);
            this.chkRole2.Name = "chkRole2";
            this.chkRole2.Properties.Caption = "Manager";
            this.chkRole2.Size = new System.Drawing.Size(130, 20);
            this.chkRole2.TabIndex = 8;
            // 
            // chkRole3
            // 
            this.chkRole3.Location = new System.Drawing.Point(110, 201);
            this.chkRole3.Name = "chkRole3";
            this.chkRole3.Properties.Caption = "Vent Officer";
            this.chkRole3.Size = new System.Drawing.Size(125, 20);
            this.chkRole3.TabIndex = 9;
            // 
            // chkRole4
            // 
            this.chkRole4.Location = new System.Drawing.Point(240, 201);
            this.chkRole4.Name = "chkRole4";
            this.chkRole4.Properties.Caption = "Shift Supervisor";
            this.chkRole4.Size = new System.Drawing.Size(130, 20);
            this.chkRole4.TabIndex = 10;
            // 
            // chkRole5
            // 
            this.chkRole5.Location = new System.Drawing.Point(110, 225);
            this.chkRole5.Name = "chkRole5";
            this.chkRole5.Properties.Caption = "Viewer";
            this.chkRole5.Size = new System.Drawing.Size(125, 20);
            this.chkRole5.TabIndex = 11;
            // 
            // pnlUser
            // 
            this.pnlUser.Controls.Add(this.lblUsername);
            this.pnlUser.Controls.Add(this.txtUsername);
            this.pnlUser.Controls.Add(this.lblName);
            this.pnlUser.Controls.Add(this.txtName);
            this.pnlUser.Controls.Add(this.lblEmailAddress);
            this.pnlUser.Controls.Add(this.txtEmail);
            this.pnlUser.Controls.Add(this.lblPassword);
            this.pnlUser.Controls.Add(this.txtPassword);
            this.pnlUser.Controls.Add(this.lblCompany);
            this.pnlUser.Controls.Add(this.txtCompany);
            this.pnlUser.Controls.Add(this.lblSuperuser);
            this.pnlUser.Controls.Add(this.chkIsSuperuser);
            this.pnlUser.Controls.Add(this.chkEnabled);
            this.pnlUser.Controls.Add(this.lblRolesFor);
            this.pnlUser.Controls.Add(this.chkRole1);
            this.pnlUser.Controls.Add(this.chkRole2);
            this.pnlUser.Controls.Add(this.chkRole3);
            this.pnlUser.Controls.Add(this.chkRole4);
            this.pnlUser.Controls.Add(this.chkRole5);
            this.pnlUser.Location = new System.Drawing.Point(12, 12);
            this.pnlUser.Name = "pnlUser";
            this.pnlUser.Size = new System.Drawing.Size(386, 256);
            this.pnlUser.TabIndex = 0;
            // 
            // btnSubmit
            // 
            this.btnSubmit.Location = new System.Drawing.Point(242, 280);
            this.btnSubmit.Name = "btnSubmit";
            this.btnSubmit.Size = new System.Drawing.Size(75, 25);
            this.btnSubmit.TabIndex = 1;
            this.btnSubmit.Text = "Submit";
            this.btnSubmit.Click += new System.EventHandler(this.btnSubmit_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(323, 280);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // EditUser
            // 
            this.AcceptButton = this.btnSubmit;
            this.ClientSize = new System.Drawing.Size(410, 317);
            this.Controls.Add(this.pnlUser);
            this.Controls.Add(this.btnSubmit);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "EditUser";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "User";
            this.pnlUser.ResumeLayout(false);
            this.pnlUser.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
