using System;
using BralaNex.Properties;

namespace BralaNex.DataAccess
{
	/// <summary>
	/// The locally kept sign-in details: the API address from AppConfig, the email and the encrypted
	/// refresh token from the user's settings.
	/// </summary>
	public static class MyLocalDb
	{
		public static string GetApiBaseLink() => (AppConfig.ApiURL ?? "").Trim().TrimEnd('/');

		public static string GetApiEmail() => Settings.Default.UserEmail;

		public static string GetApiRefreshToken() => Settings.Default.RefreshToken;

		public static void SaveApiEmail(string email)
		{
			Settings.Default.UserEmail = email;
			Settings.Default.Save();
		}

		public static void SaveApiRefreshToken(string encryptedToken)
		{
			Settings.Default.RefreshToken = encryptedToken;
			Settings.Default.Save();
		}

		/// <summary>
		/// Identifies this machine, so a stored token only decrypts where it was saved.
		/// </summary>
		public static string GetHddSerialNumber() => Environment.MachineName;
	}
}
