/*
 * Tests the sign-in and registration window and the launch of the main window against a live API
 * server supplied by the class fixture. The constructor switches the app to online mode and passes
 * the fixture's URL to the data access. It also swaps the message box hook for one that records
 * each text and answers OK. Dispose puts back the hook, the saved URL and the online flag, saves
 * the config and then runs the base clean-up. Click drives a window button and returns the message
 * it produced, while Register creates accounts straight through the data layer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Xunit;

namespace BralaNex.Tests
{
	public class StartTests : WindowTests, IClassFixture<ApiServerFixture>
	{
		/// <summary>
		/// Field initializers run before the constructor body, so these hold the settings from
		/// before this class switches to online mode, and Dispose writes them back.
		/// </summary>
		private readonly string _savedUrl = AppConfig.ApiURL;
		private readonly bool _savedOnline = AppConfig.OnlineMode;
		private readonly List<string> _messages = new List<string>();

		public StartTests(ApiServerFixture api)
		{
			AppConfig.OnlineMode = true;
			_data.SetUrl(api.Url);
			// No box is shown: the text is kept and OK returned at once, so a click never blocks
			// on a modal box and Click can read what would have appeared.
			XtraMessageBox.ShowMessage = (owner, text, caption, buttons, icon) => { _messages.Add(text); return DialogResult.OK; };
		}

		public override void Dispose()
		{
			// Puts back a hook that shows a real MessageBox, so code run after this class sees
			// ordinary boxes again.
			XtraMessageBox.ShowMessage = (owner, text, caption, buttons, icon) => MessageBox.Show(owner, text, caption, buttons, icon);
			AppConfig.ApiURL = _savedUrl;
			AppConfig.OnlineMode = _savedOnline;
			// Saved only after restoring, so what is written holds the values from before the
			// test.
			AppConfig.Save();
			base.Dispose();
		}

		private string Click(NoteLogin login, string button)
		{
			// Counting first makes the wait look for a new message, not one from an earlier click;
			// with two recorded, it pumps until a third arrives and returns that. A click that
			// shows nothing fails through PumpUntil's 20-second timeout.
			int shown = _messages.Count;
			Field<Button>(login, button).PerformClick();
			PumpUntil(() => _messages.Count > shown);
			return _messages.Last();
		}

		private void Register(string email, string password)
		{
			// Runs off the UI thread and fails the test if the registration call returns false.
			Assert.True(Wait(() => _data.UserRegistration(new RegisterRequestDto { Firstname = "Ann", LastName = "Lee", Email = email, Password = password })));
		}

		[Fact]
		public void SignInAcceptsOnlyTheRightPassword()
		{
			Register("ann@example.com", "Strong#Pass42");
			using (var login = new NoteLogin(_data))
			{
				login.Show();
				Field<TextBox>(login, "loginEmailTextEdit").Text = "ann@example.com";
				Field<TextBox>(login, "loginPasswordTextEdit").Text = "Wrong#Pass42";
				// The wrong password is tried first on the same window, so the later success also
				// shows that a failed attempt leaves the window open for another try.
				Assert.StartsWith("Login failed", Click(login, "loginButton"));
				Assert.False(_data.IsLoggedIn);

				Field<TextBox>(login, "loginPasswordTextEdit").Text = "Strong#Pass42";
				Assert.Equal("Login successful!", Click(login, "loginButton"));
				Assert.Equal(DialogResult.OK, login.DialogResult);
				Assert.True(_data.IsLoggedIn);
			}
		}

		[Fact]
		public void RegistrationRefusesWeakMismatchedAndBreachedPasswords()
		{
			using (var login = new NoteLogin(_data))
			{
				login.Show();
				Field<TabControl>(login, "tabControl").SelectedIndex = 1;
				Field<TextBox>(login, "firstNameTextEdit").Text = "Bob";
				Field<TextBox>(login, "lastNameTextEdit").Text = "Ray";
				Field<TextBox>(login, "registerEmailTextEdit").Text = "bob@example.com";
				// Shadows the class's Register: it fills both password boxes on the register tab
				// and returns the message the button produced.
				string Register(string password, string confirm)
				{
					Field<TextBox>(login, "registerPasswordTextEdit").Text = password;
					Field<TextBox>(login, "confirmPasswordTextEdit").Text = confirm;
					return Click(login, "registerButton");
				}

				Assert.StartsWith("Password is not strong enough", Register("abc12", "abc12"));
				Assert.Equal("Passwords do not match.", Register("Strong#Pass42", "Strong#Pass43"));
				// Unlike the first two, this password is long, mixed and matches its confirmation,
				// yet it is refused with a message of its own.
				Assert.Equal("Invalid password.", Register("Password123!", "Password123!"));
				// None of the refused attempts closed the dialog with OK.
				Assert.NotEqual(DialogResult.OK, login.DialogResult);

				Assert.StartsWith("Thank you for registering", Register("Strong#Pass42", "Strong#Pass42"));
				Assert.Equal(DialogResult.OK, login.DialogResult);
			}
			// After the window is disposed, signing in through the data layer confirms that the
			// account really exists.
			Assert.True(Wait(() => _data.LoginAsync("bob@example.com", "Strong#Pass42")));
		}

		[Fact]
		public void LaunchMainOpensTheMainWindowForASignedInUser()
		{
			// Sign-in and the session check go through the instance GetNotesDataAccess returns,
			// not through the test's own _data.
			var shared = VentsimNote.GetNotesDataAccess();
			Register("cat@example.com", "Strong#Pass42");
			Assert.True(Wait(() => shared.LoginAsync("cat@example.com", "Strong#Pass42")));
			// LaunchMain shows the sign-in window, modally, when no one is signed in: make sure the
			// saved session is restored before calling it, so the test cannot block.
			Task.Run(() => shared.Initialize()).GetAwaiter().GetResult();
			Assert.True(shared.IsLoggedIn);

			VentsimNote.LaunchMain();

			// Single fails if LaunchMain opened no main window or more than one; DoEvents lets the
			// window finish showing before Visible is read.
			var main = Application.OpenForms.OfType<VentsimNoteMain>().Single();
			Application.DoEvents();
			Assert.True(main.Visible);
			main.Close();
			// Logs out so the shared instance keeps no session after this test.
			Wait(() => shared.UserLogout());
		}
	}
}
