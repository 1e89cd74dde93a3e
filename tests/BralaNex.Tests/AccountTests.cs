using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BralaNex.EditForms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraWaitForm;
using Xunit;

namespace BralaNex.Tests
{
	/// <summary>
	/// xUnit makes one ApiServerFixture for all tests of the class, but a new instance of this
	/// class, and so a new registered user, for each test.
	/// </summary>
	public class AccountTests : WindowTests, IClassFixture<ApiServerFixture>
	{
		/// <summary>
		/// Unique per instance, so registering never collides with an account an earlier test left
		/// on the shared server.
		/// </summary>
		private readonly string _email = $"user{Guid.NewGuid():N}@example.com";
		/// <summary>
		/// Field initializers run before the constructor body, so these hold the values from before
		/// the constructor changes them, for Dispose to put back.
		/// </summary>
		private readonly string _savedUrl = AppConfig.ApiURL;
		private readonly bool _savedOnline = AppConfig.OnlineMode;
		private readonly Func<IWin32Window, string, string, MessageBoxButtons, MessageBoxIcon, DialogResult> _savedShow = XtraMessageBox.ShowMessage;
		/// <summary>
		/// Every message text shown while the hook is in place, in order; Click compares its count
		/// before and after a click.
		/// </summary>
		private readonly List<string> _messages = new List<string>();

		public AccountTests(ApiServerFixture api)
		{
			AppConfig.OnlineMode = true;
			_data.SetUrl(api.Url);
			// The recorder answers OK, so no dialog waits for a user.
			XtraMessageBox.ShowMessage = (owner, text, caption, buttons, icon) => { _messages.Add(text); return DialogResult.OK; };
			// The registration result is not checked here; the login assertion on the next line is
			// what proves the account exists.
			Wait(() => _data.UserRegistration(new RegisterRequestDto { Firstname = "Ann", LastName = "Lee", Email = _email, Password = "Str0ng!Pass#2026" }));
			Assert.True(Wait(() => _data.LoginAsync(_email, "Str0ng!Pass#2026")));
		}

		public override void Dispose()
		{
			XtraMessageBox.ShowMessage = _savedShow;
			AppConfig.ApiURL = _savedUrl;
			AppConfig.OnlineMode = _savedOnline;
			// Save writes the restored values back, since AppConfig.Load reads from what Save
			// stores (see BuildTests).
			AppConfig.Save();
			base.Dispose();
		}

		private static void Type(Form form, string field, string text) => Field<TextBox>(form, field).Text = text;

		/// <summary>
		/// Clicks the button and runs the window until it shows a message, which is answered.
		/// </summary>
		private string Click(Form form, string button)
		{
			// The count from before the click, so waiting for it to grow ignores older messages
			// and covers handlers that show their message only after an awaited call.
			int shown = _messages.Count;
			Field<Button>(form, button).PerformClick();
			PumpUntil(() => _messages.Count > shown);
			return _messages.Last();
		}

		[Fact]
		public void PasswordChangeNeedsTheRightCurrentPassword()
		{
			var form = new ChangePassword(_data, null);
			form.Show();
			Type(form, "txtCurrentPassword", "Wrong!Pass#2026");
			Type(form, "txtNewPassword", "N3w!Pass#2026");
			Type(form, "txtConfirmNewPassword", "N3w!Pass#2026");
			// The refusal keeps the form open, so the same form takes the second attempt.
			Assert.StartsWith("Your password could not be changed", Click(form, "btnSubmit"));

			Type(form, "txtCurrentPassword", "Str0ng!Pass#2026");
			Assert.Equal("Your password has been changed!", Click(form, "btnSubmit"));
			// Success closes the form; the logins below then check the server-side change: the old
			// password fails and the new one works.
			Assert.True(form.IsDisposed);
			Assert.False(Wait(() => _data.LoginAsync(_email, "Str0ng!Pass#2026")));
			Assert.True(Wait(() => _data.LoginAsync(_email, "N3w!Pass#2026")));
		}

		[Fact]
		public void ResetIsRequestedForAKnownEmailOnly()
		{
			using (var form = new RequestPasswordReset(_data, null))
			{
				form.Show();
				Type(form, "txtUsername", _email);
				// The same form answers both the known and the unknown address.
				Assert.StartsWith("A password reset email has been sent", Click(form, "btnSubmit"));
				Type(form, "txtUsername", "nobody@example.com");
				Assert.StartsWith("No password reset email", Click(form, "btnSubmit"));
			}
		}

		[Fact]
		public void UserAddedWithTwoRolesIsListedWithThem()
		{
			var email = $"new{Guid.NewGuid():N}@example.com";
			var add = new EditUser(_data, null);
			add.Show();
			Type(add, "txtUsername", "Ben");
			Type(add, "txtName", "Miner");
			Type(add, "txtEmail", email);
			Type(add, "txtPassword", "B3n!Pass#2026");
			// Positions 2 and 4 of the role list below come out true: Manager and ShiftSupervisor.
			Field<CheckBox>(add, "chkRole2").Checked = true;
			Field<CheckBox>(add, "chkRole4").Checked = true;
			Assert.StartsWith("Thank you for registering", Click(add, "btnSubmit"));
			Assert.True(add.IsDisposed);

			using (var list = new EditUsers(_data, null))
			{
				list.Show();
				UserDataModel user = null;
				// The list loads asynchronously, so the grid's data source is polled until it
				// holds the new email; SingleOrDefault also throws if the email is listed twice.
				PumpUntil(() => (user = (Field<GridControl>(list, "gridControl1").DataSource as List<UserDataModel>)?.SingleOrDefault(u => u.Email == email)) != null);
				Assert.Equal(("Ben", "Miner"), (user.Firstname, user.Lastname));
				Assert.Equal(new[] { false, true, false, true, false }, new[] { user.Admin, user.Manager, user.VentOfficer, user.ShiftSupervisor, user.Viewer });
			}
		}

		[Fact]
		public void UsersListThatCannotBeReadShowsNoProgressAfterwards()
		{
			// The server no longer answers once signed in
			_data.SetUrl("http://127.0.0.1:9");
			using (var list = new EditUsers(_data, null))
			{
				list.Show();
				var shown = DateTime.UtcNow;
				// A fixed two-second wait, since a failed load gives no change of data source to
				// wait for.
				PumpUntil(() => DateTime.UtcNow > shown.AddSeconds(2));
				Assert.Null(Field<GridControl>(list, "gridControl1").DataSource);
				// Fails if a progress indicator is still visible after the failed load.
				Assert.DoesNotContain(list.Controls.OfType<ProgressIndicator>(), p => p.Visible);
			}
		}

		[Fact]
		public void MadeUpLicenceIsRefusedAndTheDialogSaysSo()
		{
			using (var dialog = new LicenseActivation(_data, null))
			{
				dialog.Show();
				Field<NumericUpDown>(dialog, "spinEdit1").Value = 12345;
				Type(dialog, "textEdit1", "MADE-UP-CODE");
				Assert.StartsWith("Refused", Click(dialog, "simpleButton1"));
				Assert.False(dialog.NoteLicense.IsAuthorised);
				Assert.EndsWith("Not activated", dialog.Text);
				// The dialog's licence must be the very object the data access holds, so its
				// refused state is shared rather than copied.
				Assert.Same(dialog.NoteLicense, _data.NoteLicense);
			}
		}
	}
}
