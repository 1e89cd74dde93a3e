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

/// <summary>
/// Licence activation dialog, with NoteLicense public so callers can read the licence object after
/// the dialog closes.
/// </summary>
public class LicenseActivation : Form
{
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Starts as a fresh object so reading it never yields null, even when activation never runs.
    /// </summary>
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
    }

    /// <summary>
    /// Async void because it is an event handler, so exceptions thrown after an await are not
    /// returned to a caller.
    /// </summary>
    private async void simpleButton1_Click(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Always reports the input as valid.
    /// </summary>
    private bool ValidateInput()
    {
        return true;
    }

    private void LicenseActivation_Load(object sender, EventArgs e)
    {
    }

    protected override void Dispose(bool disposing)
    {
        // components is null when no designer component was created, so it is checked before
        // disposing.
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
    }
}
