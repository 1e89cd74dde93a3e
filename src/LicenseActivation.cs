/*
 * Dialog that collects a licence number, activation code, company, site and email, sends them to
 * the data access layer's activation call and shows the licence it gets back. NoteLicense holds
 * the licence passed in or, after a call, the server's reply, so the caller can read it once the
 * dialog closes. The dialog closes itself only when that reply is authorised.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using Newtonsoft.Json;
using NLog;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web;
using System.Windows.Forms;
using BralaNex.DataAccess;
using BralaNex.Model;
using BralaNex.Utils;

namespace BralaNex;

public class LicenseActivation : Form
{
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();
    public LicenseReturnDTO NoteLicense = new LicenseReturnDTO();
    private readonly INotesDataAccess dataAccess;
    private readonly LicenseActivationDTO activationDto;
    private readonly ProgressController progressController;
    private IContainer components;
    private TextEdit textEdit1;
    private TextEdit textEdit2;
    private TextEdit textEdit3;
    private TextEdit textEdit4;
    private LabelControl labelControl1;
    private LabelControl labelControl2;
    private LabelControl labelControl3;
    private LabelControl labelControl4;
    private LabelControl labelControl5;
    private SpinEdit spinEdit1;
    private SimpleButton simpleButton1;

    public LicenseActivation(INotesDataAccess dataAccess, 
        LicenseReturnDTO noteLicense)
    {
        this.dataAccess = dataAccess;
        // Without a licence given, the dialog starts from one that is not authorised: only the
        // server's answer can authorise it.
        NoteLicense = noteLicense ?? new LicenseReturnDTO { IsAuthorised = false };
        activationDto = new LicenseActivationDTO();
        progressController = new ProgressController(this);
        InitializeComponent();
    }

    private async void simpleButton1_Click(object sender, EventArgs e)
    {
        if (!ValidateInput())
            return;

        // The spin editor has no decimal places and ranges from 0 to int.MaxValue, so the cast to
        // int loses nothing.
        activationDto.LicenseNumber = (int)spinEdit1.Value;
        activationDto.ActivationCode = textEdit1.Text.Trim();
        activationDto.ActivationCompany = textEdit2.Text.Trim();
        activationDto.ActivationSite = textEdit3.Text.Trim();
        activationDto.ActivationEmail = textEdit4.Text.Trim();

        // The button stays disabled until the call ends, so a second click or Enter press cannot
        // start another activation; the finally block restores it and closes the progress display
        // whether the call returns or throws.
        simpleButton1.Enabled = false;
        progressController.ShowProgress("Activating licence");
        try
        {
            NoteLicense = await dataAccess.LicenseActivateApi(activationDto);
        }
        finally
        {
            progressController.CloseProgress();
            simpleButton1.Enabled = true;
        }

        // Reached only when the call returned: the title and message show the reply's status, with
        // a warning icon when the reply is not authorised.
        Text = "Licence Activation - " + NoteLicense.LicenseStatus;
        XtraMessageBox.Show(this, NoteLicense.LicenseInfo, NoteLicense.LicenseStatus, MessageBoxButtons.OK,
            NoteLicense.IsAuthorised ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
        if (NoteLicense.IsAuthorised)
            Close();
    }

    /// <summary>
    /// The licence number and the activation code are required.
    /// </summary>
    private bool ValidateInput()
    {
        // Company, site and email may be empty; a zero licence number or a blank code stops the
        // activation.
        if (spinEdit1.Value > 0 && !string.IsNullOrWhiteSpace(textEdit1.Text))
            return true;
        XtraMessageBox.Show(this, "Enter the licence number and the activation code.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return false;
    }

    /// <summary>
    /// Shows the licence held: its status in the title, its details in the fields.
    /// </summary>
    private void LicenseActivation_Load(object sender, EventArgs e)
    {
        Text = "Licence Activation - " + NoteLicense.LicenseStatus;
        // Every field but the activation code is filled from the licence held.
        spinEdit1.EditValue = NoteLicense.Number;
        textEdit2.Text = NoteLicense.Company;
        textEdit3.Text = NoteLicense.Site;
        textEdit4.Text = NoteLicense.Email;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
        this.spinEdit1 = new DevExpress.XtraEditors.SpinEdit();
        this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
        this.textEdit1 = new DevExpress.XtraEditors.TextEdit();
        this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
        this.textEdit2 = new DevExpress.XtraEditors.TextEdit();
        this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
        this.textEdit3 = new DevExpress.XtraEditors.TextEdit();
        this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
        this.textEdit4 = new DevExpress.XtraEditors.TextEdit();
        this.simpleButton1 = new DevExpress.XtraEditors.SimpleButton();
        ((System.ComponentModel.ISupportInitialize)(this.spinEdit1.Properties)).BeginInit();
        this.SuspendLayout();
        // 
        // labelControl1
        // 
        this.labelControl1.Location = new System.Drawing.Point(12, 15);
        this.labelControl1.Name = "labelControl1";
        this.labelControl1.Text = "Licence number";
        // 
        // spinEdit1
        // 
        this.spinEdit1.DecimalPlaces = 0;
        this.spinEdit1.Location = new System.Drawing.Point(130, 12);
        this.spinEdit1.Minimum = 0;
        this.spinEdit1.Maximum = int.MaxValue;
        this.spinEdit1.Name = "spinEdit1";
        this.spinEdit1.Size = new System.Drawing.Size(240, 20);
        this.spinEdit1.TabIndex = 0;
        // 
        // labelControl2
        // 
        this.labelControl2.Location = new System.Drawing.Point(12, 43);
        this.labelControl2.Name = "labelControl2";
        this.labelControl2.Text = "Activation code";
        // 
        // textEdit1
        // 
        this.textEdit1.Location = new System.Drawing.Point(130, 40);
        this.textEdit1.Name = "textEdit1";
        this.textEdit1.Size = new System.Drawing.Size(240, 20);
        this.textEdit1.TabIndex = 1;
        // 
        // labelControl3
        // 
        this.labelControl3.Location = new System.Drawing.Point(12, 71);
        this.labelControl3.Name = "labelControl3";
        this.labelControl3.Text = "Company";
        // 
        // textEdit2
        // 
        this.textEdit2.Location = new System.Drawing.Point(130, 68);
        this.textEdit2.Name = "textEdit2";
        this.textEdit2.Size = new System.Drawing.Size(240, 20);
        this.textEdit2.TabIndex = 2;
        // 
        // labelControl4
        // 
        this.labelControl4.Location = new System.Drawing.Point(12, 99);
        this.labelControl4.Name = "labelControl4";
        this.labelControl4.Text = "Site";
        // 
        // textEdit3
        // 
        this.textEdit3.Location = new System.Drawing.Point(130, 96);
        this.textEdit3.Name = "textEdit3";
        this.textEdit3.Size = new System.Drawing.Size(240, 20);
        this.textEdit3.TabIndex = 3;
        // 
        // labelControl5
        // 
        this.labelControl5.Location = new System.Drawing.Point(12, 127);
        this.labelControl5.Name = "labelControl5";
        this.labelControl5.Text = "Email";
        // 
        // textEdit4
        // 
        this.textEdit4.Location = new System.Drawing.Point(130, 124);
        this.textEdit4.Name = "textEdit4";
        this.textEdit4.Size = new System.Drawing.Size(240, 20);
        this.textEdit4.TabIndex = 4;
        // 
        // simpleButton1
        // 
        this.simpleButton1.Location = new System.Drawing.Point(270, 160);
        this.simpleButton1.Name = "simpleButton1";
        this.simpleButton1.Size = new System.Drawing.Size(100, 25);
        this.simpleButton1.TabIndex = 5;
        this.simpleButton1.Text = "Activate";
        this.simpleButton1.Click += new System.EventHandler(this.simpleButton1_Click);
        // 
        // LicenseActivation
        // 
        this.AcceptButton = this.simpleButton1;
        this.ClientSize = new System.Drawing.Size(384, 197);
        this.Controls.Add(this.labelControl1);
        this.Controls.Add(this.spinEdit1);
        this.Controls.Add(this.labelControl2);
        this.Controls.Add(this.textEdit1);
        this.Controls.Add(this.labelControl3);
        this.Controls.Add(this.textEdit2);
        this.Controls.Add(this.labelControl4);
        this.Controls.Add(this.textEdit3);
        this.Controls.Add(this.labelControl5);
        this.Controls.Add(this.textEdit4);
        this.Controls.Add(this.simpleButton1);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "LicenseActivation";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Licence Activation";
        this.Load += new System.EventHandler(this.LicenseActivation_Load);
        ((System.ComponentModel.ISupportInitialize)(this.spinEdit1.Properties)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
