/*
 * Checks three things that need no window or server: AppConfig values surviving Save and Load, a
 * stored refresh token that decrypts only with the key it was made with, and per-field change
 * tracking on a data model.
 */
using System;
using System.IO;
using BralaNex.DataAccess;
using BralaNex.Model;
using Xunit;

namespace BralaNex.Tests
{
	public class BuildTests
	{
		[Fact]
		public void AppConfigSettingsComeBackAfterReload()
		{
			string url = AppConfig.ApiURL;
			bool online = AppConfig.OnlineMode;
			// Settings are process-wide and saved, so the finally puts back and saves the values
			// read above even when an assertion fails.
			try
			{
				AppConfig.ApiURL = "http://127.0.0.1:5999";
				AppConfig.OnlineMode = false;
				AppConfig.Save();
				// Set opposite to the saved values, so the assertions pass only if Load really
				// read them back.
				AppConfig.ApiURL = null;
				AppConfig.OnlineMode = true;
				AppConfig.Load();
				Assert.Equal("http://127.0.0.1:5999", AppConfig.ApiURL);
				Assert.False(AppConfig.OnlineMode);
			}
			finally
			{
				AppConfig.ApiURL = url;
				AppConfig.OnlineMode = online;
				AppConfig.Save();
			}
		}

		[Fact]
		public void RefreshTokenDecryptsOnlyForTheSameEmailAndMachine()
		{
			// The key is email and machine joined by a bar; changing either part makes
			// DecryptToken throw.
			string stored = ApiCalls.EncryptToken("refresh-token-value", "ann@example.com|MACHINE-1");
			Assert.Equal("refresh-token-value", ApiCalls.DecryptToken(stored, "ann@example.com|MACHINE-1"));
			Assert.ThrowsAny<Exception>(() => ApiCalls.DecryptToken(stored, "bob@example.com|MACHINE-1"));
			Assert.ThrowsAny<Exception>(() => ApiCalls.DecryptToken(stored, "ann@example.com|MACHINE-2"));
		}

		[Fact]
		public void ChangeTrackingMarksChangedFields()
		{
			var method = new MeasurementMethodDataModel { Name = "Discrete" };
			// Only changes after this call count: Name set in the initializer leaves IsModified
			// false.
			method.StartTrackingPerFieldChanges();
			Assert.False(method.IsModified);
			Assert.False(method.IsDeleted);

			method.Name = "Continuous";

			Assert.True(method.IsModified);
			Assert.True(method.IsFieldModified(nameof(MeasurementMethodDataModel.Name)));
			Assert.False(method.IsFieldModified(nameof(MeasurementMethodDataModel.IsActive)));
			Assert.Equal(ObjectState.Modified, method.CollectionState);
		}
	}
}
