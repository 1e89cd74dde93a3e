/*
 * Runs the spreadsheet imports end to end on a temporary offline store: record imports through the
 * NoteImportProcessor steps, and station imports through the importer window. Each test makes a
 * template .xlsx with ImportTemplateBuilder, writes its rows into the Detail sheet with
 * FillDetail, then checks the status and action chosen for every row. The record test calls the
 * steps in the order their results feed each other: read the file, apply mappings, fetch stored
 * duplicates, analyse, build review rows, reconvert units. The station test drives the window and
 * pumps its message loop, so its async handlers finish on the test thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BralaNex.ColumnEditors;
using BralaNex.Model;
using BralaNex.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraTab;
using NPOI.XSSF.UserModel;
using Xunit;

namespace BralaNex.Tests
{
	/// <summary>A temporary offline store and a temporary .xlsx file for each test.</summary>
	public abstract class ImportTestBase : WindowTests
	{
		/// <summary>
		/// A fresh file name per test instance; Dispose deletes it.
		/// </summary>
		protected readonly string _xlsx = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

		/// <summary>
		/// Without Mono's WinForms context: the analysis test is async, and the window test takes the context itself.
		/// </summary>
		protected ImportTestBase() : base(useWindowsContext: false)
		{
		}

		public override void Dispose()
		{
			base.Dispose();
			File.Delete(_xlsx);
		}

		/// <summary>Writes the rows under the header of the template's "Detail" sheet.</summary>
		protected void FillDetail(params object[][] rows)
		{
			// The workbook is read in full and the file closed before File.Create below truncates
			// the same path.
			XSSFWorkbook workbook;
			using (var stream = File.OpenRead(_xlsx))
				workbook = new XSSFWorkbook(stream);
			var sheet = workbook.GetSheet("Detail");
			for (int r = 0; r < rows.Length; r++)
			{
				// Row 0 holds the template's header, so data starts at row 1.
				var row = sheet.CreateRow(r + 1);
				for (int c = 0; c < rows[r].Length; c++)
				{
					// Only DateTime, double and string values get a cell; a null or any other
					// value leaves that cell absent, as the record rows' empty fourth column does.
					if (rows[r][c] is DateTime date) row.CreateCell(c).SetCellValue(date);
					else if (rows[r][c] is double value) row.CreateCell(c).SetCellValue(value);
					else if (rows[r][c] is string text) row.CreateCell(c).SetCellValue(text);
				}
			}
			using (var stream = File.Create(_xlsx))
				workbook.Write(stream);
		}
	}

	public class RecordImportTests : ImportTestBase
	{
		[Fact]
		public async Task RecordFileFromTheTemplateIsAnalysedAgainstStoredRecords()
		{
			// UnitMultiplication gives the metric value: 300 ft/min × 0.00508 = 1.524, the value
			// checked for the new row below.
			await _data.ProcessChangesAsync(new[] { new RecordTypeWithUnitDataModel { Name = "Velocity", Unit = "ft/min", UnitMultiplication = 0.00508 } });
			var velocity = Assert.Single(await _data.GetAllRecordTypesWithUnits(true));
			var station = new StationDataModel { StationName = "V1" };
			await _data.ProcessChangesAsync(new[] { station });
			var user = Guid.NewGuid();
			// Two stored readings, 500 on the first day and 400 on the second; the file then
			// brings a repeat, a changed value and a new third day.
			DateTime day1 = new DateTime(2026, 5, 1, 8, 0, 0), day2 = day1.AddDays(1), day3 = day1.AddDays(2);
			RecordDataModel Stored(DateTime date, double value) => new RecordDataModel
			{
				StationId = station.Id, RecordedById = user, RecordDate = date,
				SelectedRecordTypes = new BindingList<SelectedRecordTypeDataModel> { new SelectedRecordTypeDataModel { RecordTypeId = velocity.Id, Value = value, Unit = "ft/min" } }
			};
			await _data.ProcessChangesAsync(new[] { Stored(day1, 500), Stored(day2, 400) });

			ImportTemplateBuilder.CreateTemplateFile(_xlsx, new[] { velocity });
			RecordTypeImportMap.Load(new[] { velocity });
			// Rows: an exact repeat, a changed value, a new day, an unknown station, and a comment
			// of one space, which only the last row has.
			FillDetail(
				new object[] { day1, "Ann", "V1", null, "same", 500.0 },
				new object[] { day2, "Ann", "V1", null, "changed", 450.0 },
				new object[] { day3, "Ann", "V1", null, "new", 300.0 },
				new object[] { day3, "Ann", "Nowhere", null, "unmapped", 1.0 },
				new object[] { day3, "Ann", "V1", null, " ", 2.0 });
			var file = NoteImportProcessor.ReadRecordImportFile(_xlsx);
			Assert.Equal(5, file.ImportedRows.Count);
			Assert.Contains("Velocity", file.PreviewTable.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));

			// The station key is 'v1 ' while the file says 'V1', and the test expects the row to
			// map, so matching ignores case and surrounding spaces.
			var mapped = NoteImportProcessor.ApplyMappings(file.ImportedRows,
				NoteImportProcessor.BuildMappingDictionary(new[] { new ImportMappingSelection<int> { ImportedValue = "v1 ", Status = ImportMappingStatus.Mapped, Id = station.Id } }),
				NoteImportProcessor.BuildMappingDictionary(new[] { new ImportMappingSelection<Guid> { ImportedValue = "Ann", Status = ImportMappingStatus.Mapped, Id = user } }),
				null);
			// Unmapped and comment-less rows stay in the list at their own index, marked ignored
			// with a reason, rather than being dropped.
			Assert.Equal("Station 'Nowhere' has not been mapped.", mapped[3].IgnoreReason);
			Assert.Equal((true, "Comments are required."), (mapped[4].IsIgnored, mapped[4].IgnoreReason));
			// Duplicate-check parameters are built from the imported rows, not the mapped ones.
			var stored = await _data.GetRecordDuplicateCheckData(NoteImportProcessor.BuildDuplicateCheckParameters(file.ImportedRows));
			var analysis = NoteImportProcessor.AnalyseImport(mapped, stored);
			var review = NoteImportProcessor.BuildImportReviewRows(analysis);

			// Ignored rows come out as ExactDuplicate with action Ignore, like the true repeat;
			// the changed value is a ValueConflict and is still imported.
			Assert.Equal(new[] { ImportedMeasurementStatus.ExactDuplicate, ImportedMeasurementStatus.ValueConflict, ImportedMeasurementStatus.NewRecordMeasurement, ImportedMeasurementStatus.ExactDuplicate, ImportedMeasurementStatus.ExactDuplicate },
				review.Select(r => r.Status).ToArray());
			Assert.Equal(new[] { ImportReviewAction.Ignore, ImportReviewAction.Import, ImportReviewAction.Import, ImportReviewAction.Ignore, ImportReviewAction.Ignore }, review.Select(r => r.Action).ToArray());
			Assert.Equal(400, review[1].ExistingValue);
			// One new row (day three), one conflict (400 to 450) and two ignored rows; the exact
			// repeat counts in none of the three.
			Assert.Equal((1, 1, 2), (analysis.NewRecordCount, analysis.ConflictCount, analysis.IgnoredRowCount));

			// Six decimal places absorb float error in 300 × 0.00508.
			Assert.Equal(1.524, review[2].ImportedMetricValue, 6);
			velocity.Unit = "ft/s";
			velocity.UnitMultiplication = 0.3048;
			// After the record type's unit changes, the review rows take the new unit and
			// multiplier: 300 × 0.3048 = 91.44.
			NoteImportProcessor.ApplyCurrentUnitConversionsToReviewRows(review, new[] { velocity });
			Assert.Equal("ft/s", review[2].Unit);
			Assert.Equal(91.44, review[2].ImportedMetricValue, 6);
		}

	}

	public class StationImporterTests : ImportTestBase
	{
		/// <summary>Pumps the window's messages until done holds (the form's handlers run on this thread).</summary>
		private static void Pump(Func<bool> done)
		{
			// The 20-second limit stops a stuck handler from hanging the run; the final assert
			// turns a timeout into a failure.
			var until = DateTime.Now.AddSeconds(20);
			while (!done() && DateTime.Now < until)
			{
				// DoEvents runs queued window messages, including continuations posted to the
				// windows context, on this thread.
				Application.DoEvents();
				Thread.Sleep(10);
			}
			Assert.True(done());
		}

		[Fact]
		public void StationFileFromTheTemplateIsReviewedAndItsNewStationsSaved()
		{
			var mine = new MineDataModel { Name = "North", IsActive = true };
			var level = new LevelDataModel { Name = "L1" };
			var group = new GroupDataModel { Name = "Vent" };
			var user = new UserDataModel { Id = Guid.NewGuid(), Firstname = "Ann", Lastname = "Lee", Email = "ann@example.com" };
			// Run on the thread pool and waited on, before any windows context is installed; each
			// save finishes before the next, since the station row uses the ids of the records
			// saved before it.
			Task.Run(async () =>
			{
				await _data.ProcessChangesAsync(new[] { mine });
				await _data.ProcessChangesAsync(new[] { level });
				await _data.ProcessChangesAsync(new[] { group });
				await _data.ProcessChangesAsync(new[] { user });
				await _data.ProcessChangesAsync(new[] { new StationDataModel { StationName = "S1", MineId = mine.Id, LevelId = level.Id, GroupId = group.Id, RecordedById = user.Id, X = 1, Y = 2, Z = 3 } });
			}).Wait();
			ImportTemplateBuilder.CreateStationTemplateFile(_xlsx);
			// S1 matches the stored station, S2 names its mine by id text rather than by name, and
			// S3 is new.
			FillDetail(
				new object[] { "S1", "North", "L1", "Vent", "Ann Lee", 1.0, 2.0, 3.0 },
				new object[] { "S2", mine.Id.ToString(), "L1", "Vent", "Ann Lee", 10.0, 20.0, 30.0 },
				new object[] { "S3", "North", "L1", "Vent", "Ann Lee", 11.0, 21.0, 31.0 });

			// The window's async handlers continue on this thread, pumped by Pump.
			var savedContext = SynchronizationContext.Current;
			// Installed only after the seeding, so the form's awaits resume on this thread and are
			// run by Pump; the finally restores the previous context.
			UseWindowsContextOnThisThread();
			using (var form = new VentsimNoteStationImporter(_data, new VentsimNoteLookups(_data)))
			try
			{
				form.Show();
				var grids = Descendants(form).OfType<GridControl>().ToList();
				var review = grids.Single(g => g.Name == "reviewGridControl");
				var tabs = Descendants(form).OfType<XtraTabControl>().First();
				// Waits for the form's load on show: both grids bound and the tabs enabled, before
				// any file is read.
				Pump(() => grids.Single(g => g.Name == "gridControl2").DataSource != null && review.DataSource != null && tabs.Enabled);

				// Reading and applying are separate steps; apply takes the LoadResult of the read.
				var read = form.OpenAndAppendStationFilesAsync(new[] { _xlsx });
				Pump(() => read.IsCompleted);
				var applied = form.ApplyImportedStationRowsAsync(read.Result.LoadResult);
				Pump(() => applied.IsCompleted);
				var rows = (BindingList<StationImportReviewRow>)review.DataSource;
				// The file grid, bound before any file was read, shows the rows read.
				var fileCells = Descendants(grids.Single(g => g.Name == "gridControl1")).OfType<DataGridView>().SelectMany(d => d.Rows.Cast<DataGridViewRow>()).Select(r => r.Cells[1].Value);
				// Column 1 of each displayed row, skipping null cells.
				Assert.Equal(new object[] { "S1", "S2", "S3" }, fileCells.Where(v => v != null));
				Assert.Equal(new[] { ImportedStationStatus.ExactDuplicate, ImportedStationStatus.NewStation, ImportedStationStatus.NewStation }, rows.Select(r => r.Status).ToArray());
				// Every row resolves to the same mine, level, group and user, S2's mine id text
				// and the full name of the recorder included.
				Assert.All(rows, r => Assert.Equal((mine.Id, level.Id, group.Id, (Guid?)user.Id), (r.MineId, r.LevelId, r.GroupId, r.RecordedById)));

				tabs.SelectedTabPageIndex = 1;
				// The button is found by its text once the second tab is selected.
				Descendants(form).OfType<SimpleButton>().Single(b => b.Text == "Save All").PerformClick();
				// Saving rebinds the review grid to a new list, so a changed data source with the
				// tabs enabled again marks the end of the save.
				Pump(() => review.DataSource != rows && tabs.Enabled);
				// Run on the thread pool, because this thread now holds the windows context, and
				// blocking on a call that resumes there could deadlock.
				Assert.Equal(new[] { "S1", "S2", "S3" }, Task.Run(() => _data.GetAllStations(true)).Result.Select(s => s.StationName).OrderBy(n => n));
				// Re-reviewed after saving, every row, S2 and S3 included, is an exact duplicate.
				Assert.All((BindingList<StationImportReviewRow>)review.DataSource, r => Assert.Equal(ImportedStationStatus.ExactDuplicate, r.Status));
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(savedContext);
			}
		}

		/// <summary>
		/// Depth first, each control before its children, so controls nested in panels and tabs are
		/// found too.
		/// </summary>
		private static IEnumerable<Control> Descendants(Control control) =>
			control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
	}
}
