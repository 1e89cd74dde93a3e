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
			Assert.All(stored, m => Assert.True(m.RequiresSync && m.OfflineEntry && m.Id < 0));

			var south = stored.Single(m => m.Name == "South");
			south.Name = "South Pit";
			south.IsModified = true;
			var north = stored.Single(m => m.Name == "North");
			north.IsDeleted = true;
			await _data.ProcessChangesAsync(stored);

			var reread = await new NotesDataAccess(_file).GetAllMines(true);
			Assert.Equal("South Pit", Assert.Single(reread).Name);
		}

		[Fact]
		public async Task RecordKeepsItsMeasurements()
		{
			var station = new StationDataModel { StationName = "V1", AreaUnit = "m2", Area = 12 };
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
			Assert.Equal(new double?[] { 2.5, 21 }, reread.SelectedRecordTypes.OrderBy(v => v.Unit == "C").Select(v => v.Value));
			Assert.All(reread.SelectedRecordTypes, v => Assert.Equal(record.Id, v.RecordId));
		}
	}
}
