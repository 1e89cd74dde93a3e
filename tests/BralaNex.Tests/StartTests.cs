using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BralaNex.DataAccess;
using Xunit;

namespace BralaNex.Tests
{
	[Collection("Windows")]
	public class StartTests : IClassFixture<ApiServerFixture>, IDisposable
	{
		private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
		private readonly NotesDataAccess _data;
		private readonly string _savedUrl = AppConfig.ApiURL;
		private readonly bool _savedOnline = AppConfig.OnlineMode;
		private readonly SynchronizationContext _savedContext = SynchronizationContext.Current;
		private readonly List<string> _messages = new List<string>();

		public StartTests(ApiServerFixture api)
		{
			// Continuations of the windows' async handlers run on this thread, pumped by PumpUntil.
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			AppConfig.OnlineMode = true;
			_data = new NotesDataAccess(_file);
			_data.SetUrl(api.Url);
			NoteLogin.ShowMessage = (text, caption, buttons, icon) => { _messages.Add(text); return DialogResult.OK; };
		}

		public void Dispose()
		{
			NoteLogin.ShowMessage = MessageBox.Show;
			AppConfig.ApiURL = _savedUrl;
			AppConfig.OnlineMode = _savedOnline;
			AppConfig.Save();
			SynchronizationContext.SetSynchronizationContext(_savedContext);
			File.Delete(_file);
		}

		/// <summary>
		/// Runs the window's messages until the condition holds; fails after 20 seconds.
		/// </summary>
		internal static void PumpUntil(Func<bool> done)
		{
			var until = DateTime.UtcNow.AddSeconds(20);
			while (!done())
			{
				Assert.True(DateTime.UtcNow < until, "timed out");
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		private static T Field<T>(NoteLogin login, string name) =>
			(T)typeof(NoteLogin).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(login);

		private string Click(NoteLogin login, string button)
		{
			int shown = _messages.Count;
			Field<Button>(login, button).PerformClick();
			PumpUntil(() => _messages.Count > shown);
			return _messages.Last();
		}

		/// <summary>
		/// Waits for a data call off this thread, whose messages only PumpUntil runs.
		/// </summary>
		private static T Wait<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();

		private void Register(string email, string password)
		{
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
				string Register(string password, string confirm)
				{
					Field<TextBox>(login, "registerPasswordTextEdit").Text = password;
					Field<TextBox>(login, "confirmPasswordTextEdit").Text = confirm;
					return Click(login, "registerButton");
				}

				Assert.StartsWith("Password is not strong enough", Register("abc12", "abc12"));
				Assert.Equal("Passwords do not match.", Register("Strong#Pass42", "Strong#Pass43"));
				Assert.Equal("Invalid password.", Register("Password123!", "Password123!"));
				Assert.NotEqual(DialogResult.OK, login.DialogResult);

				Assert.StartsWith("Thank you for registering", Register("Strong#Pass42", "Strong#Pass42"));
				Assert.Equal(DialogResult.OK, login.DialogResult);
			}
			Assert.True(Wait(() => _data.LoginAsync("bob@example.com", "Strong#Pass42")));
		}

		[Fact]
		public void LaunchMainOpensTheMainWindowForASignedInUser()
		{
			var shared = VentsimNote.GetNotesDataAccess();
			Register("cat@example.com", "Strong#Pass42");
			Assert.True(Wait(() => shared.LoginAsync("cat@example.com", "Strong#Pass42")));
			// LaunchMain shows the sign-in window, modally, when no one is signed in: make sure the
			// saved session is restored before calling it, so the test cannot block.
			Task.Run(() => shared.Initialize()).GetAwaiter().GetResult();
			Assert.True(shared.IsLoggedIn);

			VentsimNote.LaunchMain();

			var main = Application.OpenForms.OfType<VentsimNoteMain>().Single();
			Application.DoEvents();
			Assert.True(main.Visible);
			main.Close();
			Wait(() => shared.UserLogout());
		}
	}
}
