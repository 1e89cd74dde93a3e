/*
 * Exercises the offline store through NotesDataAccess on a temporary database file per test.
 * Models are saved with ProcessChangesAsync and usually read back through a second NotesDataAccess
 * on the same file, so the results come from the file rather than from the first instance. The
 * tests cover new, changed and deleted lookup rows, child rows kept with their record or
 * instrument, and the history report's filters and column switches. They also cover listing
 * deleted stations and recovering them. The IsModified and IsDeleted flags set on the models mark
 * what each row's save should do.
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
	public class OfflineStoreTests : IDisposable
	{
		/// <summary>
		/// The N format writes the Guid as 32 digits without hyphens, giving a unique file name per
		/// test.
		/// </summary>
		private readonly string _file = Path.Combine(Path.GetTempPath(), $"bralanex-{Guid.NewGuid():N}.db");
		private readonly NotesDataAccess _data;

		public OfflineStoreTests()
		{
			_data = new NotesDataAccess(_file);
		}

		public void Dispose()
		{
			File.Delete(_file);
		}

		[Fact]
		public async Task NewLookupRowsAreStoredChangedAndDeleted()
		{
			var mines = new[] { new MineDataModel { Name = "North", IsActive = true }, new MineDataModel { Name = "South" } };
			await _data.ProcessChangesAsync(mines);

			var stored = await new NotesDataAccess(_file).GetAllMines();
			Assert.Equal(new[] { "North", "South" }, stored.OrderBy(m => m.Name).Select(m => m.Name));
			// Rows created offline come back with negative ids and are flagged both OfflineEntry
			// and RequiresSync.
			Assert.All(stored, m => Assert.True(m.RequiresSync && m.OfflineEntry && m.Id < 0));

			var south = stored.Single(m => m.Name == "South");
			south.Name = "South Pit";
			// IsModified is set alongside the new Name to mark the row as changed for the next
			// ProcessChangesAsync call.
			south.IsModified = true;
			var north = stored.Single(m => m.Name == "North");
			north.IsDeleted = true;
			await _data.ProcessChangesAsync(stored);

			// North was flagged deleted, so only the renamed South Pit is read back.
			var reread = await new NotesDataAccess(_file).GetAllMines(true);
			Assert.Equal("South Pit", Assert.Single(reread).Name);
		}

		[Fact]
		public async Task RecordKeepsItsMeasurements()
		{
			var station = new StationDataModel { StationName = "V1", AreaUnit = "m2", Area = 12 };
			// Saving the station first gives it the Id that the record refers to.
			await _data.ProcessChangesAsync(new[] { station });
			var record = new RecordDataModel
			{
				StationId = station.Id,
				RecordDate = new DateTime(2026, 5, 1, 8, 0, 0),
				SelectedRecordTypes = new BindingList<SelectedRecordTypeDataModel>
				{
					new SelectedRecordTypeDataModel { RecordTypeId = 4, Value = 2.5, Unit = "m/s" },
					new SelectedRecordTypeDataModel { RecordTypeId = 1, Value = 21, Unit = "C" },
				}
			};
			await _data.ProcessChangesAsync(new[] { record });

			var reread = await new NotesDataAccess(_file).GetRow<RecordDataModel>(record.IdString);
			Assert.Equal(station.Id, reread.StationId);
			// Ordering by Unit == "C" puts false before true, so the m/s value comes first: 2.5,
			// then 21.
			Assert.Equal(new double?[] { 2.5, 21 }, reread.SelectedRecordTypes.OrderBy(v => v.Unit == "C").Select(v => v.Value));
			// Each child value is tied to the id the saved record received.
			Assert.All(reread.SelectedRecordTypes, v => Assert.Equal(record.Id, v.RecordId));
		}

		[Fact]
		public async Task InstrumentKeepsItsNewCorrections()
		{
			var instrument = new InstrumentDataModel
			{
				Name = "Anemometer",
				InstrumentCorrections = new BindingList<InstrumentCorrectionDataModel>
				{
					new InstrumentCorrectionDataModel { IndicatedValue = 1 },
					new InstrumentCorrectionDataModel { IndicatedValue = 2 },
				}
			};
			await _data.ProcessChangesAsync(new[] { instrument });

			var reread = await new NotesDataAccess(_file).GetRow<InstrumentDataModel>(instrument.IdString);
			// The corrections are sorted before comparing, so their stored order does not matter.
			Assert.Equal(new[] { 1.0, 2.0 }, reread.InstrumentCorrections.Select(c => c.IndicatedValue).OrderBy(v => v));
		}

		[Fact]
		public async Task HistoryReportFollowsItsFiltersAndColumnSwitches()
		{
			var stations = new[] { new StationDataModel { StationName = "A" }, new StationDataModel { StationName = "B" } };
			await _data.ProcessChangesAsync(stations);
			var records = new[]
			{
				new RecordDataModel { StationId = stations[0].Id, RecordDate = new DateTime(2026, 1, 10), SiteStatus = "Open" },
				new RecordDataModel { StationId = stations[0].Id, RecordDate = new DateTime(2026, 3, 10), SiteStatus = "Open" },
				new RecordDataModel { StationId = stations[1].Id, RecordDate = new DateTime(2026, 1, 12), SiteStatus = "Open" },
			};
			await _data.ProcessChangesAsync(records);

			// Only the first record is for station A and inside the date range; the second A
			// record falls after EndDate and the third belongs to B. IncludeSiteStatus false drops
			// the Status column, while Mine stays.
			var report = await _data.GetHistoryReport(new HistoryReportFilterParams
			{
				StationId = stations[0].Id, StartDate = new DateTime(2026, 1, 1), EndDate = new DateTime(2026, 2, 1), IncludeSiteStatus = false
			});

			// RecordID is read as a DataRow value and converted to long before comparing it with
			// the record's Id.
			Assert.Equal(records[0].Id, Convert.ToInt64(Assert.Single(report.Rows.Cast<System.Data.DataRow>())["RecordID"]));
			Assert.False(report.Columns.Contains("Status"));
			Assert.True(report.Columns.Contains("Mine"));
		}

		[Fact]
		public async Task DeletedStationIsListedAndRecovered()
		{
			var station = new StationDataModel { StationName = "Gone" };
			await _data.ProcessChangesAsync(new[] { station });
			station.IsDeleted = true;
			await _data.ProcessChangesAsync(new[] { station });
			// The deleted station is absent from GetAllStations(true) but still listed by
			// GetDeletedStations.
			Assert.Empty(await _data.GetAllStations(true));

			var deleted = Assert.Single(await _data.GetDeletedStations());
			// Passing -1 lists nothing, while the call without an argument lists the one deleted
			// station.
			Assert.Empty(await _data.GetDeletedStations(-1));
			// Recovery puts the station back into the station list and takes it out of the deleted
			// list.
			await _data.RecoverStationAsync(deleted.Id);

			Assert.Equal("Gone", Assert.Single(await _data.GetAllStations(true)).StationName);
			Assert.Empty(await _data.GetDeletedStations());
		}
	}
}
