/*
 * Shows a dialog with a login tab and a register tab, both using the INotesDataAccess exposed as
 * DataAccess. Login trims the email and password and passes them to LoginAsync. Registration
 * checks, in order, the email format, that both passwords match, and a local strength score. It
 * then runs an optional HIBP breach check with a progress indicator and sends a
 * RegisterRequestDto. Either success sets DialogResult to OK and hides the form.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using NLog;
using System;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BralaNex.DataAccess;
using BralaNex.Utils;
using MessageBox = DevExpress.XtraEditors.XtraMessageBox;

namespace BralaNex
{
	public class NoteLogin : Form
	{
		private static readonly Logger _LOGGER = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Set once by either constructor and read by both button handlers through DataAccess.
		/// </summary>
		private readonly INotesDataAccess notesDataAccess;
		/// <summary>
		/// Created by this form in each constructor and released in Dispose.
		/// </summary>
		private readonly ProgressController progressController;
		private System.ComponentModel.IContainer components;
		private XtraTabControl tabControl;
		private XtraTabPage registerTabPage;
		private SimpleButton registerButton;
		private XtraTabPage loginTabPage;
		private SimpleButton loginButton;
		private CheckEdit checkBreachCheckEdit;
		private TextEdit firstNameTextEdit;
		private TextEdit loginEmailTextEdit;
		private TextEdit loginPasswordTextEdit;
		private TextEdit lastNameTextEdit;
		private TextEdit confirmPasswordTextEdit;
		private TextEdit registerEmailTextEdit;
		private TextEdit registerPasswordTextEdit;
		private LabelControl infoLabel;

		public INotesDataAccess DataAccess
		{
			get { return notesDataAccess; }
		}

		public NoteLogin()
		{
			notesDataAccess = VentsimNote.GetNotesDataAccess();
			progressController = new ProgressController(this);
			InitializeComponent();
		}

		/// <summary>
		/// Lets the caller supply the data access instead of taking it from
		/// VentsimNote.GetNotesDataAccess.
		/// </summary>
		public NoteLogin(INotesDataAccess dataAccess)
		{
			notesDataAccess = dataAccess;
			progressController = new ProgressController(this);
			InitializeComponent();
		}


		/// <summary>
		/// Async void event handler: an exception from LoginAsync is not caught here.
		/// </summary>
		private async void LoginButton_Click(object sender, EventArgs e)
		{
			// Both values are trimmed, so leading or trailing spaces typed in a password are not
			// sent.
			var email = this.loginEmailTextEdit.Text.Trim();
			var password = this.loginPasswordTextEdit.Text.Trim();

			bool isAuthenticated = await DataAccess.LoginAsync(email, password);

			if (isAuthenticated)
			{
				MessageBox.Show("Login successful!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
				// Registration sets the same OK result, so a caller cannot tell the two success
				// paths apart by DialogResult alone.
				this.DialogResult = DialogResult.OK;
				this.Hide();
			}
			else
			{
				MessageBox.Show("Login failed. Please check your username and password.",
					"Login Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private async void RegisterButton_Click(object sender, EventArgs e)
		{
			var emailAddress = this.registerEmailTextEdit.Text.Trim();
			var emailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
			if (!emailRegex.IsMatch(emailAddress))
			{
				MessageBox.Show("Please enter a valid email address.", "Invalid Email", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			var password = this.registerPasswordTextEdit.Text.Trim();
			var confirm = this.confirmPasswordTextEdit.Text.Trim();
			if (password != confirm)
			{
				MessageBox.Show("Passwords do not match.", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			var passwordStrength = this.GetPasswordStrength(password);
			// Only "Strong" is accepted, so "Medium" is rejected the same as "Weak".
			if (passwordStrength != "Strong")
			{
				MessageBox.Show("Password is not strong enough. Please choose a stronger password.",
					"Weak Password", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			// Check for password breaches
			progressController.ShowProgress("checking password");
			// The finally block closes the progress indicator opened above on every exit,
			// including the early returns inside this try.
			try
			{
				if (this.checkBreachCheckEdit.Checked)
				{
					// Awaited, so the window keeps running until the check finishes or the 3-second
					// limit passes. Failures surface as an exception and are handled below.
					bool isBreached = await new Constants.HIBPChecker("VentsimNotes").CheckPasswordAsync(password, TimeSpan.FromSeconds(3));
					if (isBreached)
					{
						MessageBox.Show("Invalid password.");
						return;
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure of the check, including the 3-second timeout or a network error,
				// stops registration rather than skipping the check.
				MessageBox.Show("We cannot tell if this is a valid password now. Please, try again later.");
				return;
			}
			finally
			{
				progressController.CloseProgress();
			}

			var firstName = this.firstNameTextEdit.Text.Trim();
			var lastName = this.lastNameTextEdit.Text.Trim();
			var displayName = firstName + " " + lastName;
			// First letter of the first name plus up to two letters of the last name, e.g. "Ann"
			// and "Lee" give "ALe"; Math.Min keeps Substring in range for short or empty names.
			var displayAbbreviation = firstName.Substring(0, Math.Min(1, firstName.Length)) + lastName.Substring(0, Math.Min(2, lastName.Length));

			var resp = await DataAccess.UserRegistration(new RegisterRequestDto { Firstname = firstName, LastName = lastName, Email = emailAddress, Password = password });
			// A refused registration is treated as an existing account for this email.
			if (!resp)
			{
				MessageBox.Show("It seems an account already exists with this email. Try logging in instead or using another email address. \r\n"
					+ "If you have forgotten your password, go to www.notesportal.example (under products) and click on Ventsim Notes.");
				return;
			}

			MessageBox.Show("Thank you for registering. You can login now.", "Thank for registering", MessageBoxButtons.OK, MessageBoxIcon.Information);
			this.DialogResult = DialogResult.OK;
			this.Hide();
		}

		/// <summary>
		/// Waits on the task's Result on the calling thread, so failures arrive wrapped in an
		/// AggregateException and its InnerException picks the returned text; the progress
		/// indicator is closed in finally on every path.
		/// </summary>
		private string GetPasswordBreachMessage(string password)
		{
			var progressText = "Checking password";
			var hibpChecker = new Constants.HIBPChecker("VentsimNotes");

			progressController.ShowProgress(progressText);
			try
			{
				var response = hibpChecker.CheckPasswordAsync(password, TimeSpan.FromSeconds(3));
				var isBreached = response.Result;
				if (isBreached)
				{
					return "Password has been PWNED! Do not use it";
				}
				return "Password has not been found in the HIBP database";
			}
			catch (AggregateException ex)
			{
				_LOGGER.Error(ex);
				if (ex.InnerException is HttpRequestException httpException)
				{
					return httpException.Message;
				}
				if (ex.InnerException is TimeoutException timeoutException)
				{
					return timeoutException.Message;
				}
				if (ex.InnerException is InvalidOperationException invalidOperationException)
				{
					return invalidOperationException.Message;
				}
				return "Error checking password: " + ex.Message;
			}
			catch (OperationCanceledException)
			{
				return "Password check timed out";
			}
			catch (Exception ex)
			{
				_LOGGER.Error(ex);
				return "Error checking password: " + ex.Message;
			}
			finally
			{
				progressController.CloseProgress();
			}
		}

		/// <summary>
		/// Scores 0 to 8 points: three for length thresholds, four for character classes and one
		/// for variety. For example, "Passw0rd!" (9 characters, 8 distinct, all four classes)
		/// scores 7 and is Strong, while "abcdefgh" scores 4 and is Medium.
		/// </summary>
		private string GetPasswordStrength(string password)
		{
			// Check if password meets minimum requirements first
			if (string.IsNullOrEmpty(password))
			{
				return "Weak";
			}

			int score = 0;

			// Length checks
			if (password.Length >= 3)
			{
				score++;
			}

			if (password.Length >= 8)
			{
				score++;
			}

			if (password.Length >= 12)
			{
				score++;
			}

			// Character variety checks
			if (password.ToCharArray().Any(char.IsUpper))
			{
				score++;
			}

			if (password.ToCharArray().Any(char.IsLower))
			{
				score++;
			}

			if (password.ToCharArray().Any(char.IsDigit))
			{
				score++;
			}

			// Special characters - broader set
			if (password.ToCharArray().Any(c => "!@#$%^&*()-_=+[]{}|;:'\",.<>?/~`".Contains(c)))
			{
				score++;
			}

			// Additional bonus for diversity
			int uniqueChars = password.ToCharArray().Distinct().Count();
			// For example, "aaaaaab" has only two distinct characters and gets no point here.
			if (uniqueChars >= 6 && password.Length >= 6)
			{
				score++;
			}

			// Return strength level based on minimum requirements
			if (password.Length < 6)
			{
				return "Weak";
			}

			// Reached only with six or more characters, so a short password is Weak whatever its
			// score.
			if (score >= 5)
			{
				return "Strong";
			}

			if (score >= 3)
			{
				return "Medium";
			}

			return "Weak";
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			// Disposed whether or not disposing is true, since the form created it.
			if (progressController != null)
			{
				progressController.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Places every control at fixed coordinates, selects the login tab first and ticks the
		/// breach check by default. Layout is suspended while controls are added and resumed at the
		/// end, so layout runs once rather than per change.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tabControl = new XtraTabControl();
			this.registerTabPage = new XtraTabPage();
			this.registerButton = new SimpleButton();
			this.loginTabPage = new XtraTabPage();
			this.loginButton = new SimpleButton();
			this.checkBreachCheckEdit = new CheckEdit();
			this.firstNameTextEdit = new TextEdit();
			this.loginEmailTextEdit = new TextEdit();
			this.loginPasswordTextEdit = new TextEdit();
			this.lastNameTextEdit = new TextEdit();
			this.confirmPasswordTextEdit = new TextEdit();
			this.registerEmailTextEdit = new TextEdit();
			this.registerPasswordTextEdit = new TextEdit();
			this.infoLabel = new LabelControl();

			this.tabControl.SuspendLayout();
			this.registerTabPage.SuspendLayout();
			this.loginTabPage.SuspendLayout();
			this.SuspendLayout();

			// loginEmailTextEdit
			this.loginEmailTextEdit.Location = new System.Drawing.Point(20, 20);
			this.loginEmailTextEdit.Size = new System.Drawing.Size(260, 20);
			this.loginEmailTextEdit.Properties.NullValuePrompt = "Email";

			// loginPasswordTextEdit
			this.loginPasswordTextEdit.Location = new System.Drawing.Point(20, 50);
			this.loginPasswordTextEdit.Size = new System.Drawing.Size(260, 20);
			this.loginPasswordTextEdit.Properties.NullValuePrompt = "Password";
			this.loginPasswordTextEdit.Properties.UseSystemPasswordChar = true;

			// loginButton
			this.loginButton.Location = new System.Drawing.Point(20, 85);
			this.loginButton.Size = new System.Drawing.Size(260, 25);
			this.loginButton.Text = "Login";
			this.loginButton.Click += new EventHandler(this.LoginButton_Click);

			// loginTabPage
			this.loginTabPage.Text = "Login";
			this.loginTabPage.Controls.Add(this.loginEmailTextEdit);
			this.loginTabPage.Controls.Add(this.loginPasswordTextEdit);
			this.loginTabPage.Controls.Add(this.loginButton);

			// firstNameTextEdit
			this.firstNameTextEdit.Location = new System.Drawing.Point(20, 20);
			this.firstNameTextEdit.Size = new System.Drawing.Size(125, 20);
			this.firstNameTextEdit.Properties.NullValuePrompt = "First name";

			// lastNameTextEdit
			this.lastNameTextEdit.Location = new System.Drawing.Point(155, 20);
			this.lastNameTextEdit.Size = new System.Drawing.Size(125, 20);
			this.lastNameTextEdit.Properties.NullValuePrompt = "Last name";

			// registerEmailTextEdit
			this.registerEmailTextEdit.Location = new System.Drawing.Point(20, 50);
			this.registerEmailTextEdit.Size = new System.Drawing.Size(260, 20);
			this.registerEmailTextEdit.Properties.NullValuePrompt = "Email";

			// registerPasswordTextEdit
			this.registerPasswordTextEdit.Location = new System.Drawing.Point(20, 80);
			this.registerPasswordTextEdit.Size = new System.Drawing.Size(260, 20);
			this.registerPasswordTextEdit.Properties.NullValuePrompt = "Password";
			this.registerPasswordTextEdit.Properties.UseSystemPasswordChar = true;

			// confirmPasswordTextEdit
			this.confirmPasswordTextEdit.Location = new System.Drawing.Point(20, 110);
			this.confirmPasswordTextEdit.Size = new System.Drawing.Size(260, 20);
			this.confirmPasswordTextEdit.Properties.NullValuePrompt = "Confirm password";
			this.confirmPasswordTextEdit.Properties.UseSystemPasswordChar = true;

			// checkBreachCheckEdit
			this.checkBreachCheckEdit.Location = new System.Drawing.Point(20, 140);
			this.checkBreachCheckEdit.Size = new System.Drawing.Size(260, 20);
			this.checkBreachCheckEdit.Properties.Caption = "Check password against known breaches";
			this.checkBreachCheckEdit.Checked = true;

			// infoLabel
			this.infoLabel.Location = new System.Drawing.Point(20, 170);

			// registerButton
			this.registerButton.Location = new System.Drawing.Point(20, 195);
			this.registerButton.Size = new System.Drawing.Size(260, 25);
			this.registerButton.Text = "Register";
			this.registerButton.Click += new EventHandler(this.RegisterButton_Click);

			// registerTabPage
			this.registerTabPage.Text = "Register";
			this.registerTabPage.Controls.Add(this.firstNameTextEdit);
			this.registerTabPage.Controls.Add(this.lastNameTextEdit);
			this.registerTabPage.Controls.Add(this.registerEmailTextEdit);
			this.registerTabPage.Controls.Add(this.registerPasswordTextEdit);
			this.registerTabPage.Controls.Add(this.confirmPasswordTextEdit);
			this.registerTabPage.Controls.Add(this.checkBreachCheckEdit);
			this.registerTabPage.Controls.Add(this.infoLabel);
			this.registerTabPage.Controls.Add(this.registerButton);

			// tabControl
			this.tabControl.Dock = DockStyle.Fill;
			this.tabControl.TabPages.AddRange(new XtraTabPage[] { this.loginTabPage, this.registerTabPage });
			this.tabControl.SelectedTabPage = this.loginTabPage;

			// NoteLogin
			this.ClientSize = new System.Drawing.Size(310, 270);
			this.Controls.Add(this.tabControl);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Ventsim Notes";

			this.loginTabPage.ResumeLayout(false);
			this.registerTabPage.ResumeLayout(false);
			this.registerTabPage.PerformLayout();
			this.tabControl.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
