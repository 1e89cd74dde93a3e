/*
 * Drives the lookup edit forms through their DevExpress grids on the offline store, opened with
 * the same constructor arguments the host passes. Each test seeds rows with Store and opens a form
 * with Open, which keeps it in _form so Dispose can close it. The test then edits cells, moves
 * focus and clicks buttons found by their field names, and finally reads the outcome back with
 * Stored through a fresh NotesDataAccess on the same file. Message boxes are recorded into
 * _messages for the life of each test, so Click can wait for the next text and compare it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.EditForms;
using BralaNex.Model;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors;
using Xunit;

namespace BralaNex.Tests
{
	/// <summary>
	/// The lookup forms opened on the offline store, as the host opens them.
	/// </summary>
	public class LookupFormsTests : WindowTests
	{
		/// <summary>
		/// Texts of every XtraMessageBox raised during the test, in the order shown; Click compares
		/// only the newest one.
		/// </summary>
		private readonly List<string> _messages = new List<string>();
		/// <summary>
		/// Held so Dispose can close the form even when an assertion fails partway through a test.
		/// </summary>
		private Form _form;

		public LookupFormsTests()
		{
			// The recorder answers Yes to every box, so any confirmation prompt goes ahead at once
			// instead of waiting for input that never comes.
			XtraMessageBox.ShowMessage = (owner, text, caption, buttons, icon) => { _messages.Add(text); return DialogResult.Yes; };
		}

		public override void Dispose()
		{
			_form?.Dispose();
			// ShowMessage is a static hook, so it is put back to a real MessageBox call here;
			// otherwise the recorder would stay in place after this test.
			XtraMessageBox.ShowMessage = (owner, text, caption, buttons, icon) => MessageBox.Show(owner, text, caption, buttons, icon);
			base.Dispose();
		}

		/// <summary>
		/// The save runs on a thread-pool task and is then waited on, so its awaits do not try to
		/// resume on the test thread while that thread is blocked in Wait.
		/// </summary>
		private void Store<T>(params T[] rows) where T : class, ITracksStateChange =>
			Task.Run(() => _data.ProcessChangesAsync(rows)).Wait();

		/// <summary>
		/// The rows as a new data access reads them from the file.
		/// </summary>
		private List<T> Stored<T>(Func<NotesDataAccess, Task<List<T>>> read) =>
			Task.Run(() => read(new NotesDataAccess(_file))).GetAwaiter().GetResult();

		/// <summary>
		/// Shows the form as the host does and waits until its grid lists the rows.
		/// </summary>
		private GridView Open<T>(string view, int rows) where T : Form
		{
			// Every form type is built from the same two arguments: the data access and a
			// VentsimNoteLookups over it.
			_form = (Form)Activator.CreateInstance(typeof(T), _data, new VentsimNoteLookups(_data));
			_form.Show();
			var gridView = Field<GridView>(_form, view);
			// The grid loads asynchronously, so messages are pumped until it has a data source and
			// exactly the expected number of rows; a count the form never reaches leaves PumpUntil
			// waiting.
			PumpUntil(() => gridView.GridControl.DataSource != null && gridView.RowCount == rows);
			return gridView;
		}

		/// <summary>
		/// Focuses a row; the grid may make the move once it runs its messages.
		/// </summary>
		private static void Focus(GridView view, int rowHandle)
		{
			view.FocusedRowHandle = rowHandle;
			PumpUntil(() => view.FocusedRowHandle == rowHandle);
		}

		private void Click(string button, string message = null)
		{
			// The count is taken before the click, so only a message raised by this click can end
			// the wait below.
			int shown = _messages.Count;
			Field<Button>(_form, button).PerformClick();
			// Without an expected message the click is not followed by any pumping or check.
			if (message != null)
			{
				PumpUntil(() => _messages.Count > shown);
				Assert.Equal(message, _messages.Last());
			}
		}

		[Fact]
		public void UnitsAreListedAndAnEditAndADeletionAreStored()
		{
			Store(new UnitDataModel { Name = "Velocity", MetricDefault = "m/s" }, new UnitDataModel { Name = "Pressure", MetricDefault = "Pa" });
			var view = Open<EditUnits>("gridView1", 2);

			// Row 0 is read before any edit; its Name identifies the unit that must survive the
			// deletion of row 1.
			var edited = (UnitDataModel)view.GetRow(0);
			view.SetRowCellValue(0, "CustomUnit", "ft/min");
			Focus(view, 1);
			// Deleting row 1 leaves only the edited unit, so a single stored unit named as row 0
			// with the new CustomUnit proves both the edit and the deletion reached the file.
			Click("DeleteItemBtn", "The item has been deleted.");

			var unit = Stored(d => d.GetAllUnits()).Single();
			Assert.Equal((edited.Name, "ft/min"), (unit.Name, unit.CustomUnit));
		}

		[Fact]
		public void RecordTypesAreListedAndAnAddAndADeletionAreStored()
		{
			Store(new RecordTypeDataModel { Name = "Velocity", ShortName = "V" });
			var view = Open<EditRecordTypes>("gridView1", 1);

			// After the one seeded row, the added row sits at handle 1; the MinRange of 5 set on
			// it is the value expected to be stored.
			Click("AddItemBtn");
			view.SetRowCellValue(1, "MinRange", 5.0);
			Click("SaveItemBtn", "Settings saved succesfully.");
			Focus(view, 0);
			// Deleting the seeded row at handle 0 after the save leaves the added row as the only
			// stored record type.
			Click("DeleteItemBtn", "The item has been deleted.");

			Assert.Equal(5.0, Stored(d => d.GetAllRecordTypes()).Single().MinRange);
		}

		[Fact]
		public void ActivitiesAreListedAndAddsAndADeletionAreStoredOnSave()
		{
			Store(new ActivitiesDataModel { Name = "Drilling", IsActive = true });
			var view = Open<EditActivities>("gDActivity", 1);

			// In EditActivities the add and the deletion reach the file only on btnSave, which is
			// why the store is polled after the click.
			view.AddNewRow();
			view.SetRowCellValue(1, "Name", "Blasting");
			Focus(view, 0);
			view.DeleteSelectedRows();
			Click("btnSave");
			PumpUntil(() => Stored(d => d.GetAllActivities()).Count == 1);

			var activity = Stored(d => d.GetAllActivities()).Single();
			// IsActive was never set on the new row, yet it is stored as true.
			Assert.Equal(("Blasting", true), (activity.Name, activity.IsActive));
		}

		[Fact]
		public void RepaintedGridReusesItsCellFonts()
		{
			Store(new ActivitiesDataModel { Name = "Drilling", IsActive = true });
			var view = Open<EditActivities>("gDActivity", 1);
			var fonts = new List<Font>();
			// Collects the Font object of each styled cell, in paint order, across both paints.
			view.RowCellStyle += (s, e) => fonts.Add(e.Appearance.Font);

			// Invalidate(true) also invalidates child controls, forcing a full repaint of the
			// grid.
			view.GridControl.Invalidate(true);
			PumpUntil(() => fonts.Count > 0);
			// Snapshot of the first paint's fonts; every font from the second paint must be one of
			// these same objects.
			var painted = fonts.ToList();
			view.GridControl.Invalidate(true);
			PumpUntil(() => fonts.Count > painted.Count);

			// The repaint styles its cells with the fonts made for the first paint.
			Assert.All(fonts, f => Assert.Contains(painted, p => ReferenceEquals(p, f)));
		}

		[Fact]
		public void RespiratoryProtectionsAreListedAndAnAddAndADeletionAreStoredOnOk()
		{
			Store(new RespiratoryProtectionDataModel { Name = "Half mask" });
			var view = Open<EditRespiratoryProtections>("respiratorDetailsGridView", 1);

			view.AddNewRow();
			view.SetRowCellValue(1, "Name", "Full face");
			Focus(view, 0);
			view.DeleteSelectedRows();
			// OkBtn both saves and hides the form, so the wait is on visibility rather than on the
			// store.
			Click("OkBtn");
			PumpUntil(() => !_form.Visible);

			Assert.Equal("Full face", Stored(d => d.GetAllRespiratoryProtections(false)).Single().Name);
		}

		[Fact]
		public void SiteStatusesAreListedAndALeftNewRowAndADeletionAreStored()
		{
			Store(new SiteStatusDataModel { Status = "Operating" });
			var view = Open<EditSiteStatuses>("gridView_SiteStatuses", 1);

			// This form has no save button: leaving the new row by focusing row 0 stores it, and
			// the deletion is stored as well, so the file is polled until one status remains.
			view.AddNewRow();
			view.SetRowCellValue(1, "Status", "Closed");
			Focus(view, 0);
			view.DeleteSelectedRows();
			PumpUntil(() => Stored(d => d.GetAllSiteStatuses()).Count == 1);

			Assert.Equal("Closed", Stored(d => d.GetAllSiteStatuses()).Single().Status);
		}

		[Fact]
		public void SiteStatusRowsWithoutAStatusOrWithATakenOneAreRefused()
		{
			Store(new SiteStatusDataModel { Status = "Operating" });
			var view = Open<EditSiteStatuses>("gridView_SiteStatuses", 1);
			var status = Field<Label>(_form, "statusLabel");

			view.AddNewRow();
			view.SetRowCellValue(1, "IsActive", true);
			Focus(view, 0);
			Assert.Equal("Line 2: Required field 'Status' is missing a value.  Please enter a value for this field.", status.Text);

			view.AddNewRow();
			// The second new row repeats the already stored status Operating, and leaving it
			// reports the status as taken.
			view.SetRowCellValue(1, "Status", "Operating");
			Focus(view, 0);
			Assert.Equal("Site Status ID is already in used.", status.Text);

			// Neither refused row reaches the file: the seeded status is the only one stored.
			Assert.Equal(new[] { "Operating" }, Stored(d => d.GetAllSiteStatuses()).Select(s => s.Status));
		}
	}
}
