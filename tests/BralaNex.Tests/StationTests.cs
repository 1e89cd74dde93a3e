/*
 * Exercises the station windows and the deleted-item recovery windows against the offline store
 * set up by WindowTests. Tests put stations and records into the store through
 * ProcessChangesAsync, then open a form and pump messages until its grid or editor shows what it
 * loaded. They drive its controls through their non-public fields and read the store back to check
 * what was saved, restored or listed. Deleting is done by setting a flag on the item and sending
 * it through the same change call, and the recovery windows list the flagged items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BralaNex.DataAccess;
using BralaNex.Model;
using DevExpress.XtraGrid.Views.Grid;
using SQLite;
using Xunit;

namespace BralaNex.Tests
{
	/// <summary>
	/// The station windows and the recovery of deleted items, on an offline store.
	/// </summary>
	public class StationTests : WindowTests
	{
		/// <summary>
		/// Gives every station the same area and unit, and returns the object it was passed, whose
		/// Id and IdString later lookups use.
		/// </summary>
		private StationDataModel Store(string name)
		{
			var station = new StationDataModel { StationName = name, Area = 10, AreaUnit = "METRE SQUARE" };
			Wait(() => _data.ProcessChangesAsync(new[] { station }));
			return station;
		}

		/// <summary>
		/// The row is not removed: the flag is saved like any change, so the item stays in the
		/// store where the recovery windows and GetDeletedStations find it.
		/// </summary>
		private void Delete(TrackChangeProperties item)
		{
			item.IsDeleted = true;
			Wait(() => _data.ProcessChangesAsync(new[] { item }));
		}

		/// <summary>
		/// Shows the form, waits until its grid (or editor) holds what it loads, and gives it back.
		/// </summary>
		private static T Open<T>(T form, Func<T, bool> loaded) where T : Form
		{
			form.Show();
			// The condition is checked on each pump; passing f => true returns straight after
			// Show.
			PumpUntil(() => loaded(form));
			return form;
		}

		private static void SaveAndWait(EditStation form)
		{
			Field<Button>(form, "saveButton").PerformClick();
			// The form closing itself after the save is what ends the wait, so a save that leaves
			// it open fails with PumpUntil's timeout.
			PumpUntil(() => form.IsDisposed);
		}

		[Fact]
		public void StationCreatedInEditStationIsStoredWithItsBearingAndListedWithItsRecordCount()
		{
			// Bindings on the name box show the form has bound its new model; no using is needed,
			// since saving disposes the form.
			var form = Open(new EditStation(_data, _lookups), f => Field<TextBox>(f, "stationTextEdit").DataBindings.Count > 0);
			Field<TextBox>(form, "stationTextEdit").Text = "North Vent";
			Field<NumericUpDown>(form, "spinEdit1").Value = 12;
			Field<DevExpress.XtraEditors.LookUpEdit>(form, "areaUnitLookupEdit").EditValue = "METRE SQUARE";
			// Choosing E on the bearing control is what the check below expects to give a
			// horizontal bearing of 90.
			Field<Controls.BearingControl>(form, "bearingControl1").radioButtonE.PerformClick();
			// Checked before saving, so that a field the form failed to set fails here, not in a message box.
			var bound = (StationDataModel)Field<BindingSource>(form, "BindingSource").Current;
			Assert.Equal(("North Vent", 90, 12.0, "METRE SQUARE"), (bound.StationName, bound.HorizontalBearing, bound.Area, bound.AreaUnit));
			SaveAndWait(form);

			// Single also proves that the save created exactly one station.
			var station = Wait(() => _data.GetAllStations(true)).Single();
			Assert.Equal(("North Vent", 90, 12.0), (station.StationName, station.HorizontalBearing, station.Area));
			// One record for the station, so the list must report a RecordCount of 1.
			Wait(() => _data.ProcessChangesAsync(new[] { new RecordDataModel { StationId = station.Id, RecordDate = DateTime.Now } }));

			// The grid sits inside the list's user control, so both fields are read to find it.
			using (var list = Open(new EditStations(_data, _lookups), f => Field<GridView>(Field<ViewStationsControl>(f, "viewStationsControl1"), "gridViewStations").RowCount > 0))
			{
				var listed = (StationDataModel)Field<GridView>(Field<ViewStationsControl>(list, "viewStationsControl1"), "gridViewStations").GetRow(0);
				Assert.Equal((station.Id, 1), (listed.Id, listed.RecordCount));
			}
		}

		[Fact]
		public void EditedStationKeepsItsId()
		{
			var stored = Store("South Drive");
			// The form is given the row read back by IdString, and the wait makes sure the
			// station's name is on screen before it is edited.
			var form = Open(new EditStation(_data, _lookups, Wait(() => _data.GetRow<StationDataModel>(stored.IdString))),
				f => Field<TextBox>(f, "stationTextEdit").Text == "South Drive");
			Field<TextBox>(form, "stationTextEdit").Text = "South Drive 2";
			SaveAndWait(form);

			var station = Wait(() => _data.GetAllStations(true)).Single();
			// A matching Id shows that the save updated the existing row, and Single would fail if
			// a second station had been added.
			Assert.Equal((stored.Id, "South Drive 2"), (station.Id, station.StationName));
		}

		[Fact]
		public void PhotoAddedOfflineIsShownAgain()
		{
			// A unique 7 by 5 PNG, so that size later proves the shown image came from this file.
			var photo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
			using (var bitmap = new Bitmap(7, 5))
				bitmap.Save(photo, ImageFormat.Png);
			var stored = Store("East Raise");
			var form = Open(new EditStation(_data, _lookups, Wait(() => _data.GetRow<StationDataModel>(stored.IdString))),
				f => Field<TextBox>(f, "stationTextEdit").Text == "East Raise");
			Field<TextBox>(form, "photoPathTextEdit").Text = photo;
			SaveAndWait(form);
			// Deleting the file before reopening means the image shown must come from the store,
			// not from the path.
			File.Delete(photo);

			using (var again = Open(new EditStation(_data, _lookups, Wait(() => _data.GetRow<StationDataModel>(stored.IdString))),
				f => Field<PictureBox>(f, "imagePictureEdit").Image != null))
				Assert.Equal(new Size(7, 5), Field<PictureBox>(again, "imagePictureEdit").Image.Size);

			// A photo that cannot be written is not taken as stored.
			Assert.ThrowsAny<IOException>(() => Wait(() => _data.UpdateStationImageApi(stored.Id, DateTime.UtcNow, new byte[] { 1 }, "no-such-folder/photo.jpg")));
		}

		[Fact]
		public void LinkStationFindsAStationByPartOfItsNameAndReturnsIt()
		{
			Store("West Portal");
			var wanted = Store("Lower Return");
			// No load condition: the grid only fills after the search below.
			using (var link = Open(new LinkStation(_data, _lookups), f => true))
			{
				// Upper case against "Lower Return", and the status must say exactly one station,
				// so the search matches part of the name regardless of case and leaves out "West
				// Portal".
				Field<ComboBox>(link, "lkpStation").Text = "RETURN";
				Field<Button>(link, "btnSearch").PerformClick();
				PumpUntil(() => Field<Label>(link, "lblSearchStatus").Text == "Showing 1 station(s)");
				Field<Button>(link, "btnLink").PerformClick();
				Assert.Equal((DialogResult.OK, wanted.Id), (link.DialogResult, link.SelectedStation.Id));
			}
		}

		[Fact]
		public void DeletedStationAndDeletedRecordAreListed()
		{
			var station = Store("Old Stope");
			var record = new RecordDataModel { StationId = station.Id, RecordDate = DateTime.Now, Comments = "gone" };
			Wait(() => _data.ProcessChangesAsync(new[] { record }));
			// The record is deleted before its station, so both are flagged rows when the windows
			// load.
			Delete(record);
			Delete(station);

			using (var stations = Open(new VentsimNoteRecoverStations(_data), f => Field<GridView>(f, "gvTrackChanges").RowCount > 0))
				Assert.Equal("Old Stope", ((DeletedStationRecoveryRow)Field<GridView>(stations, "gvTrackChanges").GetRow(0)).StationName);
			using (var records = Open(new VentsimNoteRecoverRecords(_data), f => Field<GridView>(f, "grdResults").RowCount > 0))
			{
				var row = (DeletedRecordRecoveryRow)Field<GridView>(records, "grdResults").GetRow(0);
				// The record row carries its station's name beside its own comments.
				Assert.Equal((record.Id, "Old Stope", "gone"), (row.RecordId, row.Station, row.Comment));
			}
		}

		[Fact]
		public void RestoringOneOfTwoDeletedStationsBringsBackOnlyThatOne()
		{
			Delete(Store("Pump Station"));
			Delete(Store("Fan Drive"));
			using (var form = Open(new VentsimNoteRecoverStations(_data), f => Field<GridView>(f, "gvTrackChanges").RowCount == 2))
			{
				var view = Field<GridView>(form, "gvTrackChanges");
				// Finds Fan Drive's row handle instead of assuming the grid's order; Single fails
				// if neither row or both match.
				view.FocusedRowHandle = Enumerable.Range(0, 2).Single(i => ((DeletedStationRecoveryRow)view.GetRow(i)).StationName == "Fan Drive");
				Field<Button>(form, "btnRecover").PerformClick();
				// The recovered station leaves the grid, so a single remaining row marks the
				// recovery as finished.
				PumpUntil(() => view.RowCount == 1);
			}
			Assert.Equal("Fan Drive", Wait(() => _data.GetAllStations(true)).Single().StationName);
			// Afterwards Fan Drive is the only live station and Pump Station the only deleted one.
			Assert.Equal("Pump Station", Wait(() => _data.GetDeletedStations()).Single().StationName);
		}

		[Fact]
		public void RecoveringOneOfTwoDeletedRecordsListsTheOtherWithoutAnError()
		{
			var station = Store("Return Drive");
			var records = new[] { "first", "second" }.Select(c => new RecordDataModel { StationId = station.Id, RecordDate = DateTime.Now, Comments = c }).ToList();
			Wait(() => _data.ProcessChangesAsync(records));
			records.ForEach(Delete);
			// The window asks and reports through message boxes: each is answered Yes and its caption kept.
			var shown = new List<string>();
			// Timer ticks arrive through the message loop, so they fire every 50 ms while
			// PumpUntil or a modal box pumps messages.
			using (var answer = new Timer { Interval = 50 })
			using (var form = Open(new VentsimNoteRecoverRecords(_data), f => Field<GridView>(f, "grdResults").RowCount == 2))
			{
				// Boxes are picked out by type name among the open forms; setting DialogResult
				// closes a modal form.
				answer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList()
					.ForEach(box => { shown.Add(box.Text); box.DialogResult = DialogResult.Yes; });
				answer.Start();
				var view = Field<GridView>(form, "grdResults");
				// Row 0's id is kept and row 1 is recovered, so the row left behind must be the
				// one that was not recovered.
				var other = ((DeletedRecordRecoveryRow)view.GetRow(0)).RecordId;
				view.FocusedRowHandle = 1;
				Field<Button>(form, "btnRecover").PerformClick();
				PumpUntil(() => view.RowCount == 1);
				Assert.Equal(other, ((DeletedRecordRecoveryRow)view.GetRow(0)).RecordId);
			}
			// Exactly these two captions in this order: a confirmation, then completion, with no
			// error box between them.
			Assert.Equal(new[] { "Confirm Recovery", "Recovery Complete" }, shown);
		}

		[Fact]
		public void ItemDeletedLongerAgoThanTheWindowIsNotListed()
		{
			var station = Store("Shaft Collar");
			Delete(station);
			// Moves the deleted station's UpdatedAt back 91 days straight in the SQLite file,
			// going around the data layer.
			using (var db = new SQLiteConnection(_file))
				db.Execute("UPDATE Stations SET UpdatedAt = ? WHERE Id = ?", DateTime.UtcNow.AddDays(-91), station.Id);

			var service = new DeletedItemsRecoveryService(_data);
			// Nothing is listed by default but one row with 120, so the default window is shorter
			// than 91 days and a 120-day window takes the station in.
			Assert.Empty(Wait(() => service.GetDeletedStationsAsync()));
			Assert.Single(Wait(() => service.GetDeletedStationsAsync(120)));
		}
	}
}
