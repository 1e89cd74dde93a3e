using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BralaNex.DataAccess;
using BralaNex.Model;
using BralaNex.Utils;
using NPOI.XSSF.UserModel;
using Xunit;

namespace BralaNex.Tests
{
	public class ImportTests : IDisposable
	{
		private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
		private readonly string _xlsx = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
		private readonly NotesDataAccess _data;

		public ImportTests()
		{
			_data = new NotesDataAccess(_file);
		}

		public void Dispose()
		{
			File.Delete(_file);
			File.Delete(_xlsx);
		}

		/// <summary>Writes the rows under the header of the template's "Detail" sheet.</summary>
		private void FillDetail(params object[][] rows)
		{
			XSSFWorkbook workbook;
			using (var stream = File.OpenRead(_xlsx))
				workbook = new XSSFWorkbook(stream);
			var sheet = workbook.GetSheet("Detail");
			for (int r = 0; r < rows.Length; r++)
			{
				var row = sheet.CreateRow(r + 1);
				for (int c = 0; c < rows[r].Length; c++)
				{
					if (rows[r][c] is DateTime date) row.CreateCell(c).SetCellValue(date);
					else if (rows[r][c] is double value) row.CreateCell(c).SetCellValue(value);
					else if (rows[r][c] is string text) row.CreateCell(c).SetCellValue(text);
				}
			}
			using (var stream = File.Create(_xlsx))
				workbook.Write(stream);
		}

		[Fact]
		public async Task RecordFileFromTheTemplateIsAnalysedAgainstStoredRecords()
		{
			await _data.ProcessChangesAsync(new[] { new RecordTypeWithUnitDataModel { Name = "Velocity", Unit = "ft/min", UnitMultiplication = 0.00508 } });
			var velocity = Assert.Single(await _data.GetAllRecordTypesWithUnits(true));
			var station = new StationDataModel { StationName = "V1" };
			await _data.ProcessChangesAsync(new[] { station });
			var user = Guid.NewGuid();
			DateTime day1 = new DateTime(2026, 5, 1, 8, 0, 0), day2 = day1.AddDays(1), day3 = day1.AddDays(2);
			RecordDataModel Stored(DateTime date, double value) => new RecordDataModel
			{
				StationId = station.Id, RecordedById = user, RecordDate = date,
				SelectedRecordTypes = new BindingList<SelectedRecordTypeDataModel> { new SelectedRecordTypeDataModel { RecordTypeId = velocity.Id, Value = value, Unit = "ft/min" } }
			};
			await _data.ProcessChangesAsync(new[] { Stored(day1, 500), Stored(day2, 400) });

			ImportTemplateBuilder.CreateTemplateFile(_xlsx, new[] { velocity });
			RecordTypeImportMap.Load(new[] { velocity });
			FillDetail(
				new object[] { day1, "Ann", "V1", null, "same", 500.0 },
				new object[] { day2, "Ann", "V1", null, "changed", 450.0 },
				new object[] { day3, "Ann", "V1", null, "new", 300.0 },
				new object[] { day3, "Ann", "Nowhere", null, "unmapped", 1.0 });
			var file = NoteImportProcessor.ReadRecordImportFile(_xlsx);
			Assert.Equal(4, file.ImportedRows.Count);
			Assert.Contains("Velocity", file.PreviewTable.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));

			var mapped = NoteImportProcessor.ApplyMappings(file.ImportedRows,
				NoteImportProcessor.BuildMappingDictionary(new[] { new ImportMappingSelection<int> { ImportedValue = "v1 ", Status = ImportMappingStatus.Mapped, Id = station.Id } }),
				NoteImportProcessor.BuildMappingDictionary(new[] { new ImportMappingSelection<Guid> { ImportedValue = "Ann", Status = ImportMappingStatus.Mapped, Id = user } }),
				null);
			Assert.Equal("Station 'Nowhere' has not been mapped.", mapped[3].IgnoreReason);
			var stored = await _data.GetRecordDuplicateCheckData(NoteImportProcessor.BuildDuplicateCheckParameters(file.ImportedRows));
			var analysis = NoteImportProcessor.AnalyseImport(mapped, stored);
			var review = NoteImportProcessor.BuildImportReviewRows(analysis);

			Assert.Equal(new[] { ImportedMeasurementStatus.ExactDuplicate, ImportedMeasurementStatus.ValueConflict, ImportedMeasurementStatus.NewRecordMeasurement, ImportedMeasurementStatus.ExactDuplicate },
				review.Select(r => r.Status).ToArray());
			Assert.Equal(new[] { ImportReviewAction.Ignore, ImportReviewAction.Import, ImportReviewAction.Import, ImportReviewAction.Ignore }, review.Select(r => r.Action).ToArray());
			Assert.Equal(400, review[1].ExistingValue);
			Assert.Equal((1, 1, 1), (analysis.NewRecordCount, analysis.ConflictCount, analysis.IgnoredRowCount));

			Assert.Equal(1.524, review[2].ImportedMetricValue, 6);
			velocity.Unit = "ft/s";
			velocity.UnitMultiplication = 0.3048;
			NoteImportProcessor.ApplyCurrentUnitConversionsToReviewRows(review, new[] { velocity });
			Assert.Equal("ft/s", review[2].Unit);
			Assert.Equal(91.44, review[2].ImportedMetricValue, 6);
		}
	}
}
