/*
 * Drives EditRecords and ViewHistory on the offline store. The tests cover entering a record with
 * two values and then editing it, the duplicate check on station and time, the history filters,
 * and a new record started from the history. Seed stores a station, a unit, two record types in
 * that unit and a reason linking both types, in an order that lets later rows use the ids of
 * earlier ones. Forms are driven through their named fields, PumpUntil waits out their
 * asynchronous loads, and results are read with Wait on the data access.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BralaNex.DataAccess;
using BralaNex.Model;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using Xunit;

namespace BralaNex.Tests
{
	public class RecordTests : WindowTests
	{
		/// <summary>
		/// The save runs on a thread-pool task and is awaited with GetResult, so its awaits do not
		/// resume on the blocked test thread.
		/// </summary>
		private void Store<T>(params T[] rows) where T : class, ITracksStateChange =>
			Task.Run(() => _data.ProcessChangesAsync(rows)).GetAwaiter().GetResult();

		/// <summary>
		/// A station, and a reason asking for two record types measured in m/s.
		/// </summary>
		private (StationDataModel station, ReasonDataModel reason) Seed()
		{
			var station = new StationDataModel { StationName = "S1" };
			var unit = new UnitDataModel { Name = "Speed", MetricDefault = "m/s" };
			// The station and unit are stored first, so their Ids exist before the record types
			// and the reason refer to them.
			Store(station);
			Store(unit);
			var types = new[] { new RecordTypeDataModel { Name = "Velocity", UnitId = unit.Id }, new RecordTypeDataModel { Name = "Drift", UnitId = unit.Id } };
			Store(types);
			// Each link carries the Id its record type received when stored just above.
			var links = types.Select(t => new ReasonsRecordTypeDataModel { RecordTypeId = t.Id }).ToList();
			var reason = new ReasonDataModel { Name = "Survey", IsActive = true, RecordTypes = new BindingList<ReasonsRecordTypeDataModel>(links) };
			Store(reason);
			return (station, reason);
		}

		private static void Save(EditRecords form)
		{
			Field<SimpleButton>(form, "simpleButton1").PerformClick();
			// simpleButton1 saves; the wait ends once the form sets DialogResult to OK.
			PumpUntil(() => form.DialogResult == DialogResult.OK);
		}

		[Fact]
		public void RecordEnteredWithTwoValuesComesBackWithBothAndKeepsAnEdit()
		{
			var (station, reason) = Seed();
			using (var form = new EditRecords(_data, _lookups))
			{
				form.Show();
				// A data source on lookUpEdit3 is the sign the form has finished loading its
				// lookups.
				PumpUntil(() => Field<LookUpEdit>(form, "lookUpEdit3").Properties.DataSource != null);
				Field<LookUpEdit>(form, "stationIdLookUpEdit").EditValue = station.Id;
				// Choosing the reason fills the values grid with one row per record type linked to
				// it, hence the two rows.
				Field<LookUpEdit>(form, "reasonIdLookUpEdit").EditValue = reason.Id;
				var grid = Field<GridView>(form, "gridView1");
				Assert.Equal(2, grid.RowCount);
				grid.SetRowCellValue(0, "Value", 2.5);
				grid.SetRowCellValue(1, "Value", 21.0);
				Save(form);
			}

			// With default parameters the duplicate-check query lists stored records; Single
			// proves exactly one was saved.
			var saved = Assert.Single(Wait(() => _data.GetRecordDuplicateCheckData(new DuplicateCheckParameters())));
			var record = Wait(() => _data.GetRow<RecordDataModel>(saved.IdString));
			Assert.Equal(new double?[] { 2.5, 21 }, record.SelectedRecordTypes.Select(v => v.Value).OrderBy(v => v));
			// Each value takes the m/s metric default of the record types' unit.
			Assert.All(record.SelectedRecordTypes, v => Assert.Equal("m/s", v.Unit));

			using (var form = new EditRecords(_data, _lookups, record))
			{
				form.Show();
				PumpUntil(() => Field<LookUpEdit>(form, "lookUpEdit3").Properties.DataSource != null);
				var grid = Field<GridView>(form, "gridView1");
				// The grid's row order is not fixed, so the row holding 2.5 is found by its value
				// before it is set to 3.5.
				grid.SetRowCellValue(Enumerable.Range(0, 2).Single(i => ((SelectedRecordTypeDataModel)grid.GetRow(i)).Value == 2.5), "Value", 3.5);
				Save(form);
			}
			record = Wait(() => _data.GetRow<RecordDataModel>(saved.IdString));
			// After the edit the sorted values are 3.5 and 21, so the other value was kept.
			Assert.Equal(new double?[] { 3.5, 21 }, record.SelectedRecordTypes.Select(v => v.Value).OrderBy(v => v));
		}

		[Fact]
		public void SecondRecordAtTheSameStationAndTimeIsFlaggedAsADuplicate()
		{
			var station = Seed().station;
			var time = new DateTime(2026, 5, 1, 8, 30, 0);
			Store(new RecordDataModel { StationId = station.Id, RecordDate = time });
			// The second record has the same time but no StationId; the station is passed to the
			// form separately.
			var second = new RecordDataModel { RecordDate = time, SelectedRecordTypes = new BindingList<SelectedRecordTypeDataModel>() };
			using (var form = new EditRecords(_data, _lookups, second, station.Id))
			{
				form.Show();
				// The form flags the record because one already exists at that station and time;
				// moving the time one hour later clears the flag.
				PumpUntil(() => Field<bool>(form, "_isDuplicated"));
				Field<TimeEdit>(form, "timeEdit1").EditValue = time.AddHours(1);
				PumpUntil(() => !Field<bool>(form, "_isDuplicated"));
			}
		}

		[Fact]
		public void HistoryListsOnlyTheRowsInsideItsFiltersAndDropsASwitchedOffColumn()
		{
			var stations = new[] { new StationDataModel { StationName = "A" }, new StationDataModel { StationName = "B" } };
			Store(stations);
			Store(new RecordDataModel { StationId = stations[0].Id, RecordDate = new DateTime(2026, 1, 10) },
				new RecordDataModel { StationId = stations[0].Id, RecordDate = new DateTime(2026, 3, 10) },
				new RecordDataModel { StationId = stations[1].Id, RecordDate = new DateTime(2026, 1, 12) });
			using (var form = new ViewHistory(_data, _lookups))
			{
				form.Show();
				var control = Field<ViewHistoryControl>(form, "viewHistoryControl1");
				var grid = control.gridViewHistory;
				// All three records are listed before any filter is applied, and the Mine column
				// is present.
				PumpUntil(() => grid.RowCount == 3);
				Assert.NotNull(grid.Columns["Mine"]);

				// Station A with an end date excludes both A's later record and all of B's
				// records, and clearing checkEdit3 drops the Mine column.
				Field<LookUpEdit>(control, "lookUpEdit1").EditValue = stations[0].Id;
				Field<DateEdit>(control, "dateEditToDate").EditValue = new DateTime(2026, 2, 1);
				Field<CheckEdit>(control, "checkEdit3").Checked = false;
				Field<SimpleButton>(control, "btnSearch").PerformClick();
				PumpUntil(() => grid.RowCount == 1);
				var row = (DataRowView)grid.GetRow(0);
				Assert.Equal(("A", new DateTime(2026, 1, 10)), ((string)row["Station"], (DateTime)row["DateTime"]));
				Assert.Null(grid.Columns["Mine"]);
			}
		}
		[Fact]
		public void NewRecordFromTheHistoryIsStoredForTheFocusedRowsStation()
		{
			var stations = new[] { new StationDataModel { StationName = "A" }, new StationDataModel { StationName = "B" } };
			Store(stations);
			Store(new RecordDataModel { StationId = stations[0].Id, RecordDate = new DateTime(2026, 1, 10) },
				new RecordDataModel { StationId = stations[1].Id, RecordDate = new DateTime(2026, 1, 12) });
			using (var form = new ViewHistory(_data, _lookups))
			{
				form.Show();
				var control = Field<ViewHistoryControl>(form, "viewHistoryControl1");
				PumpUntil(() => control.gridViewHistory.RowCount == 2);
				// The row for station A is found by its Station value, since the row order is not
				// fixed.
				control.gridViewHistory.FocusedRowHandle = Enumerable.Range(0, 2).Single(i => (string)((DataRowView)control.gridViewHistory.GetRow(i))["Station"] == "A");
				// The record window is a dialog: it is filled in and saved from within its own loop.
				var timer = new Timer { Interval = 50 };
				// Each tick returns until the editor is open and its lookups are loaded; the timer
				// stops before the click, so the save happens only once.
				timer.Tick += (s, e) =>
				{
					var editor = Application.OpenForms.OfType<EditRecords>().FirstOrDefault();
					if (editor == null || Field<LookUpEdit>(editor, "lookUpEdit3").Properties.DataSource == null)
						return;
					timer.Stop();
					Field<MemoEdit>(editor, "memoEdit1").Text = "entered from the history";
					Field<SimpleButton>(editor, "simpleButton1").PerformClick();
				};
				timer.Start();
				// btnNew opens the record window as a dialog, so the timer's tick fills it in and
				// clicks save; afterwards the history lists a third row.
				Field<SimpleButton>(control, "btnNew").PerformClick();
				PumpUntil(() => control.gridViewHistory.RowCount == 3);
			}
			// The new record is picked out by its comment, and it took its station from the
			// focused row, A.
			var added = Assert.Single(Wait(() => _data.GetRecordDuplicateCheckData(new DuplicateCheckParameters())), r => r.Comments == "entered from the history");
			Assert.Equal(stations[0].Id, added.StationId);
		}
	}
}
