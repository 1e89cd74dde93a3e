/*
 * Runs NotesDataAccess in online mode against the server provided by ApiServerFixture. The tests
 * cover registration and sign-in, a session that a new instance picks up after Initialize, and
 * rows saved online and then read by another instance. They also cover rows made offline that get
 * server ids when going online, and a refused licence activation. The constructor turns
 * AppConfig.OnlineMode on and stores the server's URL through a data access on the test's file
 * before any test body runs.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BralaNex.DataAccess;
using BralaNex.Model;
using Xunit;

namespace BralaNex.Tests
{
	public class OnlineTests : IClassFixture<ApiServerFixture>, IDisposable
	{
		private readonly string _file = Path.Combine(Path.GetTempPath(), $"bralanex-{Guid.NewGuid():N}.db");
		/// <summary>
		/// A new address per instance lets each test register its own account on the shared server
		/// without colliding.
		/// </summary>
		private readonly string _email = $"user{Guid.NewGuid():N}@example.com";

		public OnlineTests(ApiServerFixture server)
		{
			// Set before any NotesDataAccess is created, so the instances below start in online
			// mode.
			AppConfig.OnlineMode = true;
			new NotesDataAccess(_file).SetUrl(server.Url);
		}

		public void Dispose() => File.Delete(_file);

		private async Task<NotesDataAccess> SignedInAsync()
		{
			var data = new NotesDataAccess(_file);
			// Registration and login must both succeed before the instance is handed to a test.
			Assert.True(await data.UserRegistration(new RegisterRequestDto { Firstname = "Ann", LastName = "Lee", Email = _email, Password = "Str0ng!Pass#2026" }));
			Assert.True(await data.LoginAsync(_email, "Str0ng!Pass#2026"));
			return data;
		}

		[Fact]
		public async Task SignInNeedsTheRightPasswordAndTheSessionSurvivesARestart()
		{
			var data = new NotesDataAccess(_file);
			await data.UserRegistration(new RegisterRequestDto { Firstname = "Ann", LastName = "Lee", Email = _email, Password = "Str0ng!Pass#2026" });
			// A wrong password is refused and the right one accepted; UserName then joins the
			// first and last names.
			Assert.False(await data.LoginAsync(_email, "wrong password"));
			Assert.True(await data.LoginAsync(_email, "Str0ng!Pass#2026"));
			Assert.Equal("Ann Lee", data.UserName);

			// A new instance on the same file reports online mode, a signed-in user and the same
			// email after Initialize, so the session is kept in the file.
			var restarted = new NotesDataAccess(_file);
			await restarted.Initialize();
			Assert.True(restarted.OnlineMode);
			Assert.True(restarted.IsLoggedIn);
			Assert.Equal(_email, restarted.UserEmail);
		}

		[Fact]
		public async Task RowsSavedOnlineAreReadBackFromTheServer()
		{
			var data = await SignedInAsync();
			await data.ProcessChangesAsync(new[] { new RecordTypeDataModel { Name = "Velocity", ShortName = "V", Favourite = false } });

			// A different file with no stored rows, so the record type can only come from the
			// server.
			var other = new NotesDataAccess(Path.Combine(Path.GetTempPath(), $"bralanex-{Guid.NewGuid():N}.db"));
			await other.Initialize();
			var type = Assert.Single(await other.GetAllRecordTypes());
			Assert.Equal("Velocity", type.Name);
			Assert.False(type.Favourite);
			// Server-assigned ids are positive, unlike the negative ids of rows made offline.
			Assert.True(type.Id > 0);
		}

		[Fact]
		public async Task RowsAddedOfflineGetTheServersIdsWhenGoingOnline()
		{
			var data = await SignedInAsync();
			await data.ProcessChangesAsync(new[] { new StationDataModel { StationName = "Online one", AreaUnit = "m2", Area = 1 } });
			// One station is saved online before switching offline, so the next two rows are made
			// offline.
			await data.GoOfflineMode();

			var station = new StationDataModel { StationName = "Made offline", AreaUnit = "m2", Area = 9 };
			await data.ProcessChangesAsync(new[] { station });
			var record = new RecordDataModel
			{
				StationId = station.Id,
				RecordDate = DateTime.Now,
				SelectedRecordTypes = new BindingList<SelectedRecordTypeDataModel> { new SelectedRecordTypeDataModel { RecordTypeId = 4, Value = 3.5 } }
			};
			await data.ProcessChangesAsync(new[] { record });
			// Both offline rows have negative ids, and one station and one record now wait for
			// sync.
			Assert.True(station.Id < 0 && record.Id < 0);
			Assert.Equal((1, 1), data.GetSyncRequiredCounts());

			// An empty result from GoOnlineMode is expected when every pending row syncs.
			Assert.Empty(await data.GoOnlineMode());

			Assert.Equal((0, 0), data.GetSyncRequiredCounts());
			var stations = await data.GetAllStations(true);
			var synced = stations.Single(s => s.StationName == "Made offline");
			Assert.True(synced.Id > 0);
			var records = await data.GetRecordDuplicateCheckData(new DuplicateCheckParameters());
			var syncedRecord = Assert.Single(records);
			// The record's StationId now follows its station's server id, not the old negative
			// one.
			Assert.Equal(synced.Id, syncedRecord.StationId);
			Assert.True(syncedRecord.Id > 0);
			Assert.Equal(3.5, Assert.Single(syncedRecord.SelectedRecordTypes).Value);
		}

		[Fact]
		public async Task LicenceActivationIsRefused()
		{
			var data = await SignedInAsync();
			var licence = await data.LicenseActivateApi(new LicenseActivationDTO { LicenseNumber = 12345, ActivationCode = "ABCD-1234" });
			Assert.False(licence.IsAuthorised);
			Assert.False(string.IsNullOrEmpty(licence.StatusMessage));
			// The returned licence is the same object the data access keeps as NoteLicense.
			Assert.Same(licence, data.NoteLicense);
		}
	}
}
