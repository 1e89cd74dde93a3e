/*
 * Drives EditMines, EditLevels, EditGroups and EditReasons through their grids on the offline
 * store. Each test checks what a fresh data access reads back from the file and, for mines and
 * levels, what the form hands to the host through NoteCallbacks. Message boxes are recorded into
 * _messages instead of shown. NoteCallbacks and the message hook are static, so Dispose restores
 * the real box and clears both callbacks. Open builds each form from the data access and a lookups
 * object, then waits for its grid's data source. The Names, Add and Delete helpers locate rows by
 * handle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.EditForms;
using BralaNex.Model;
using BralaNex.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Xunit;

namespace BralaNex.Tests
{
	/// <summary>
	/// EditMines, EditLevels, EditGroups and EditReasons on the offline store, shown under Xvfb.
	/// </summary>
	public class SiteFormsTests : WindowTests
	{
		private readonly List<string> _messages = new List<string>();

		public SiteFormsTests()
		{
			// Every box is answered Yes, so prompts go ahead without blocking, and its text is
			// kept for the tests to wait on.
			XtraMessageBox.ShowMessage = (owner, text, caption, buttons, icon) => { _messages.Add(text); return DialogResult.Yes; };
		}

		public override void Dispose()
		{
			XtraMessageBox.ShowMessage = (owner, text, caption, buttons, icon) => MessageBox.Show(owner, text, caption, buttons, icon);
			NoteCallbacks.MinesPushed = null;
			NoteCallbacks.LevelsPushed = null;
			base.Dispose();
		}

		/// <summary>
		/// The rows are handed to ProcessChangesAsync as a List on a thread-pool task and awaited
		/// from the test thread.
		/// </summary>
		private void Store<T>(params T[] rows) where T : class, ITracksStateChange =>
			Task.Run(() => _data.ProcessChangesAsync(rows.ToList())).GetAwaiter().GetResult();

		/// <summary>
		/// Shows the form as the host does and waits until its grid holds the loaded rows.
		/// </summary>
		private T Open<T>(string grid) where T : Form
		{
			var form = (T)Activator.CreateInstance(typeof(T), _data, new VentsimNoteLookups(_data));
			form.Show();
			PumpUntil(() => Field<GridControl>(form, grid).DataSource != null);
			// One more DoEvents after the source appears lets queued messages that fill the grid
			// run before the test reads it.
			Application.DoEvents();
			return form;
		}

		/// <summary>
		/// The names come back in handle order, so an index into this list is the row handle for
		/// that name.
		/// </summary>
		private static List<string> Names(GridView view) =>
			Enumerable.Range(0, view.RowCount).Select(h => (string)view.GetRowCellValue(h, "Name")).ToList();

		/// <summary>
		/// A name that is not in the grid gives an index of -1.
		/// </summary>
		private static void Delete(GridView view, string name) => Delete(view, Names(view).IndexOf(name));

		private static void Delete(GridView view, int row)
		{
			view.FocusedRowHandle = row;
			// DeleteSelectedRows acts on the focused row, so the helper waits until the focus has
			// actually moved to it.
			PumpUntil(() => view.FocusedRowHandle == row);
			view.DeleteSelectedRows();
		}

		private static void Add(GridView view, string field, object value)
		{
			view.AddNewRow();
			// The newly added row is taken to be the last handle.
			view.SetRowCellValue(view.RowCount - 1, field, value);
		}

		[Fact]
		public void MinesAreListedEditedStoredAndPushedToTheHost()
		{
			Store(new MineDataModel { Name = "North" }, new MineDataModel { Name = "South" });
			List<MineDataModel> pushed = null;
			// The callback keeps the list the form hands to the host.
			NoteCallbacks.MinesPushed = mines => pushed = mines;
			var form = Open<EditMines>("gridMines");
			var view = Field<GridView>(form, "gridView");
			Assert.Equal(new[] { "North", "South" }, Names(view).OrderBy(n => n));

			Delete(view, "North");
			view.SetRowCellValue(Names(view).IndexOf("South"), "Name", "South Pit");
			Add(view, "Name", "East");
			// btnSaveLocal stores to the file and reports by message; btnSaveVentsim then pushes
			// the mines to the callback and disposes the form.
			Field<SimpleButton>(form, "btnSaveLocal").PerformClick();
			PumpUntil(() => _messages.Contains("All mines data has been saved locally."));
			Field<SimpleButton>(form, "btnSaveVentsim").PerformClick();
			PumpUntil(() => pushed != null && form.IsDisposed);

			// After deleting North, renaming South and adding East, both the pushed list and the
			// list stored in the file hold East and South Pit.
			Assert.Equal(new[] { "East", "South Pit" }, pushed.Select(m => m.Name).OrderBy(n => n));
			Assert.Equal(new[] { "East", "South Pit" }, Wait(() => new NotesDataAccess(_file).GetAllMines(true)).Select(m => m.Name).OrderBy(n => n));
		}

		[Fact]
		public void DeletingOneOfTwoNewMinesKeepsTheOther()
		{
			using (var form = Open<EditMines>("gridMines"))
			{
				var view = Field<GridView>(form, "gridView");
				Add(view, "Name", "East");
				Add(view, "Name", "West");
				// Both rows are new and unsaved; deleting West must remove only that row and keep
				// East.
				Delete(view, "West");
				Assert.Equal(new[] { "East" }, Names(view));
			}
		}

		[Fact]
		public void LevelsAreStoredAndPushedToTheHost()
		{
			Store(new LevelDataModel { Name = "L100", UpperElevation = 120, LowerElevation = 80 }, new LevelDataModel { Name = "L200" });
			List<LevelDataModel> pushed = null;
			NoteCallbacks.LevelsPushed = levels => pushed = levels;
			var form = Open<EditLevels>("gridLevels");
			var view = Field<GridView>(form, "gridView");
			Assert.Equal(new[] { "L100", "L200" }, Names(view).OrderBy(n => n));

			Delete(view, "L200");
			Add(view, "Name", "L300");
			Field<SimpleButton>(form, "btnSaveLocal").PerformClick();
			PumpUntil(() => _messages.Contains("All levels data has been saved locally."));
			var stored = Wait(() => new NotesDataAccess(_file).GetAllLevels(true));
			Assert.Equal(new[] { "L100", "L300" }, stored.Select(l => l.Name).OrderBy(n => n));
			// The stored L100 keeps the upper elevation it was seeded with.
			Assert.Equal(120f, stored.Single(l => l.Name == "L100").UpperElevation);

			Field<SimpleButton>(form, "btnSaveVentsim").PerformClick();
			PumpUntil(() => pushed != null && form.IsDisposed);
			Assert.Equal(new[] { "L100", "L300" }, pushed.Select(l => l.Name).OrderBy(n => n));
		}

		[Fact]
		public void DeletingOneOfTwoNewLevelsKeepsTheOther()
		{
			using (var form = Open<EditLevels>("gridLevels"))
			{
				var view = Field<GridView>(form, "gridView");
				Add(view, "Name", "L300");
				Add(view, "Name", "L400");
				Delete(view, "L400");
				Assert.Equal(new[] { "L300" }, Names(view));
			}
		}

		[Fact]
		public void GroupsAreStoredWithTheirManagerOnSave()
		{
			var manager = new UserDataModel { Firstname = "Max", Lastname = "Boss", Manager = true };
			Store(manager, new UserDataModel { Firstname = "Sam", Lastname = "Crew" });
			Store(new GroupDataModel { Name = "Crew A", Description = "Day shift" });
			var form = Open<EditGroups>("_gridControl");
			var view = Field<GridView>(form, "_gridView");
			Assert.Equal(new[] { "Crew A" }, Names(view));
			// A user stored without roles is no manager.
			PumpUntil(() => view.Columns["ManagerId"].ColumnEdit is RepositoryItemLookUpEdit);
			var managers = (List<ManagerDataModel>)((RepositoryItemLookUpEdit)view.Columns["ManagerId"].ColumnEdit).DataSource;
			// Only the user stored with Manager set is offered, shown as first and last name.
			Assert.Equal(new[] { "Max Boss" }, managers.Select(m => m.Name));

			// A new row starts from the previous row's shown values.
			Add(view, "Name", "Crew B");
			Assert.Equal("Day shift", view.GetRowCellValue(1, "Description"));
			// The stored manager's Id is set on the new row before the old row is deleted.
			view.SetRowCellValue(1, "ManagerId", manager.Id);
			Delete(view, "Crew A");
			Field<SimpleButton>(form, "_saveButton").PerformClick();
			// _saveButton saves and closes the form, so disposal marks the save as done.
			PumpUntil(() => form.IsDisposed);

			var group = Assert.Single(Wait(() => new NotesDataAccess(_file).GetAllGroups(true)));
			// Crew A was deleted, and Crew B is stored with the manager chosen for it.
			Assert.Equal(("Crew B", manager.Id), (group.Name, group.ManagerId));
		}

		[Fact]
		public void ReasonsAreStoredWithTheirRecordTypes()
		{
			var types = new[] { new RecordTypeDataModel { Name = "Temperature" }, new RecordTypeDataModel { Name = "Airflow" } };
			Store(types);
			Store(new ReasonDataModel { Name = "Check", RecordTypes = new BindingList<ReasonsRecordTypeDataModel> { new ReasonsRecordTypeDataModel { RecordTypeId = types[0].Id } } });
			var form = Open<EditReasons>("reasonsRecordTypeGridControl");
			var reasons = Field<GridView>(form, "gridView_ReasonsRecordTypes");
			var links = Field<GridView>(form, "gridView_ReasonListing");
			Assert.Equal(new[] { "Check" }, Names(reasons));
			// The links grid shows the record types of the listed reason, here its one link to the
			// first type.
			Assert.Equal(types[0].Id, links.GetRowCellValue(0, "RecordTypeId"));

			// A reason that still holds record types is not deleted.
			Delete(reasons, "Check");
			Assert.Equal(new[] { "Check" }, Names(reasons));
			// Deleting its only link empties Check, which is stored afterwards with no record
			// types.
			Delete(links, 0);

			// The link added after Blast ends up stored under Blast, as the result below shows.
			Add(reasons, "Name", "Blast");
			Add(links, "RecordTypeId", types[1].Id);
			var shown = Field<List<ReasonDataModel>>(form, "_reasonList");
			Field<SimpleButton>(form, "saveButton_ReasonsRecordType").PerformClick();
			// Saving replaces the _reasonList object, so a different reference marks the save as
			// finished.
			PumpUntil(() => Field<List<ReasonDataModel>>(form, "_reasonList") != shown);
			form.Close();

			var stored = Wait(() => new NotesDataAccess(_file).GetAllReasons(true)).ToDictionary(r => r.Name);
			Assert.Empty(stored["Check"].RecordTypes);
			Assert.Equal(types[1].Id, Assert.Single(stored["Blast"].RecordTypes).RecordTypeId);
		}

		[Fact]
		public void RecordTypeLinkedTwiceToAReasonIsStoredOnce()
		{
			var type = new RecordTypeDataModel { Name = "Temperature" };
			Store(type);
			Store(new ReasonDataModel { Name = "Check", RecordTypes = new BindingList<ReasonsRecordTypeDataModel> { new ReasonsRecordTypeDataModel { RecordTypeId = type.Id } } });
			var form = Open<EditReasons>("reasonsRecordTypeGridControl");
			var links = Field<GridView>(form, "gridView_ReasonListing");

			// The second link is refused when its row is left: the user stays on it, told why, and
			// Save stores nothing while it is there.
			Add(links, "RecordTypeId", type.Id);
			// Moving focus to row 0 is refused while the duplicate link sits on row 1, so the
			// focus stays there.
			links.FocusedRowHandle = 0;
			Assert.Equal(1, links.FocusedRowHandle);
			Assert.Equal("Reason Type ID is already in used.", Field<Label>(form, "statusLabel").Text);
			Field<SimpleButton>(form, "saveButton_ReasonsRecordType").PerformClick();
			// One DoEvents lets anything queued by the click run before the form is closed.
			Application.DoEvents();
			form.Close();

			var stored = Assert.Single(Wait(() => new NotesDataAccess(_file).GetAllReasons(true)));
			// Only the original link is stored; the duplicate never reached the file.
			Assert.Equal(type.Id, Assert.Single(stored.RecordTypes).RecordTypeId);
		}
	}
}
