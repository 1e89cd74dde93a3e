/*
 * Tests the level plan window and data calls: adding and deleting plans, building shape polygons
 * from a plan's GeoJSON, and fetching a plan's PDF from the store, the server and a local cache.
 * Each instance has a new level id and its own PDF bytes, so plans saved by one test do not match
 * another's checks. Window tests go through Open, which installs the windows context, creates the
 * form for the level and pumps until its grid is bound. Save clicks the button and pumps until the
 * form closes. The async tests never call Open, so they never install that context.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BralaNex.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using Xunit;

namespace BralaNex.Tests
{
	public class LevelPlanTests : WindowTests
	{
		private readonly Guid _level = Guid.NewGuid();
		/// <summary>
		/// A PDF header text plus a GUID, so byte comparisons match only this instance's plans.
		/// </summary>
		private readonly byte[] _pdf = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 plan " + Guid.NewGuid());

		/// <summary>
		/// Takes Mono's WinForms context only when a test opens the window (see Open), as its
		/// async test must not wait on a message loop.
		/// </summary>
		public LevelPlanTests() : base(useWindowsContext: false)
		{
		}

		/// <summary>
		/// Opens the plans of the level as EditLevels does and waits for them to load.
		/// </summary>
		private EditLevelPlans Open()
		{
			// Continuations of the window's async handlers run on this thread, pumped by PumpUntil.
			UseWindowsContextOnThisThread();
			var form = new EditLevelPlans(_data, VentsimNote.GetVentsimNoteLookups(), _level);
			var grid = Field<DevExpress.XtraGrid.GridControl>(form, "levelPlansGrid");
			// The data source before Show; the wait ends once the form replaces it with the loaded
			// plans, even an empty list.
			var empty = grid.DataSource;
			form.Show();
			PumpUntil(() => grid.DataSource != empty);
			return form;
		}

		private static void Save(EditLevelPlans form)
		{
			// The form disposes itself after a successful save, so that marks the save as done.
			Field<Button>(form, "saveButton").PerformClick();
			PumpUntil(() => form.IsDisposed);
		}

		/// <summary>
		/// A random offset of up to 3000 days gives plans different dates in most runs; the
		/// two-levels test sets two dates equal on purpose.
		/// </summary>
		private LevelPlanDataModel NewPlan(Guid level) =>
			new LevelPlanDataModel { Id = Guid.NewGuid(), LevelId = level, Date = new DateTime(2031, 1, 1).AddDays(new Random().Next(3000)), IsActive = true, LevelPlanPdfBytes = _pdf };

		[Fact]
		public void PlanAddedWithItsPdfIsStoredAndListedForItsLevelOnly()
		{
			var other = NewPlan(Guid.NewGuid());
			// The lambda returns 0 only to give Wait a result type.
			Wait(async () => { await _data.ProcessChangesAsync(new[] { other }); return 0; });

			var form = Open();
			var view = Field<GridView>(form, "levelPlansView");
			// The other level's plan must not appear in this level's grid.
			Assert.Equal(0, view.RowCount);
			view.AddNewRow();
			// The new row at index 0 is the plan object the grid created; the test sets only its
			// date and PDF.
			var plan = (LevelPlanDataModel)view.GetRow(0);
			plan.Date = new DateTime(2030, 6, 1);
			plan.LevelPlanPdfBytes = _pdf;
			Save(form);

			// Read back through the data calls: one plan for this level with the grid's id, the
			// other level's plan still alone on its level, and the PDF bytes stored with it.
			var stored = Assert.Single(Wait(() => _data.GetLevelPlanDataForLevel(_level, null)));
			Assert.Equal(plan.Id, stored.Id);
			Assert.Equal(other.Id, Assert.Single(Wait(() => _data.GetLevelPlanDataForLevel(other.LevelId, null))).Id);
			Assert.Equal(_pdf, Wait(() => _data.GetLevelPlanPdf(_level, stored.Id, "2030-06-01.pdf", stored.Date)));
		}

		/// <summary>
		/// A GeoJSON Feature whose polygon is a closed five-point square ring; side 10 gives (0,0),
		/// (10,0), (10,10), (0,10) and back to (0,0).
		/// </summary>
		private static string Square(int side) =>
			$"{{\"type\":\"Feature\",\"geometry\":{{\"type\":\"Polygon\",\"coordinates\":[[[0,0],[{side},0],[{side},{side}],[0,{side}],[0,0]]]}}}}";

		/// <summary>
		/// First throws if the plan has no row in the view.
		/// </summary>
		private static int RowOf(GridView view, Guid planId) =>
			Enumerable.Range(0, view.RowCount).First(i => ((LevelPlanDataModel)view.GetRow(i)).Id == planId);

		/// <summary>
		/// Clicks the Create Shapes button of a row as the user does.
		/// </summary>
		private static void PressCreateShapes(EditLevelPlans form, Guid planId)
		{
			int row = RowOf(Field<GridView>(form, "levelPlansView"), planId);
			// The clickable grid is the DataGridView docked to fill the GridControl.
			var grid = Field<DevExpress.XtraGrid.GridControl>(form, "levelPlansGrid").Controls.OfType<DataGridView>().First(g => g.Dock == DockStyle.Fill);
			int column = grid.Columns.Cast<DataGridViewColumn>().First(c => c.HeaderText == "Create Shapes").Index;
			// OnCellContentClick is protected, so it is invoked by reflection with the Create
			// Shapes column and the plan's row, the event a click on that cell raises.
			typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new DataGridViewCellEventArgs(column, row) });
		}

		/// <summary>
		/// The distinct vertices of the polygon bytes (one polygon of one ring).
		/// </summary>
		private static (double, double)[] Corners(byte[] polygon)
		{
			using var reader = new BinaryReader(new MemoryStream(polygon));
			// Two ints of 1 (one polygon, one ring), then a point count and an X and Y double per
			// point.
			Assert.Equal((1, 1), (reader.ReadInt32(), reader.ReadInt32()));
			// Distinct drops the closing point that repeats the first, and sorting removes the
			// ring's start and direction: Square(10)'s five points give four corners.
			return Enumerable.Range(0, reader.ReadInt32()).Select(_ => (reader.ReadDouble(), reader.ReadDouble())).Distinct().OrderBy(c => c).ToArray();
		}

		[Fact]
		public void CreateShapesStoresThePlansPolygonReplacesItOnOkAndNeedsGeoJson()
		{
			var plan = NewPlan(_level);
			plan.LevelPlanGeoJson = System.Text.Encoding.UTF8.GetBytes(Square(10));
			var bare = NewPlan(_level);
			Wait(async () => { await _data.ProcessChangesAsync(new[] { plan, bare }); return 0; });
			var asked = new System.Collections.Generic.List<string>();
			var savedShow = XtraMessageBox.ShowMessage;
			// Confirmations are recorded and answered OK, so the overwrite goes ahead; the finally
			// restores the hook.
			XtraMessageBox.ShowMessage = (owner, text, caption, buttons, icon) => { asked.Add(text); return DialogResult.OK; };
			try
			{
				var form = Open();
				var status = Field<Label>(form, "statusLabel");
				PressCreateShapes(form, plan.Id);
				// The status text is polled because the handler finishes asynchronously.
				PumpUntil(() => status.Text == "Shapes created successfully from level plan.");
				var stored = Wait(() => _data.GetLevelPolygonsByIdAsync(plan.Id, plan.WorkspaceId));
				Assert.Equal(new[] { (0.0, 0.0), (0.0, 10.0), (10.0, 0.0), (10.0, 10.0) }, Corners(stored.PolygonRawData));

				var view = Field<GridView>(form, "levelPlansView");
				((LevelPlanDataModel)view.GetRow(RowOf(view, plan.Id))).LevelPlanGeoJson = System.Text.Encoding.UTF8.GetBytes(Square(20));
				// The same plan again with a square of side 20: the stored polygon must be
				// replaced after one confirmation.
				PressCreateShapes(form, plan.Id);
				PumpUntil(() => status.Text == "Shapes overwritten successfully from level plan.");
				// Only the overwrite asks; the first creation showed no message.
				Assert.Equal(new[] { "Overwrite the existed shapes for this level plan?" }, asked);
				var replaced = Wait(() => _data.GetLevelPolygonsByIdAsync(plan.Id, plan.WorkspaceId));
				// The same id means the record was updated in place, not a second one added.
				Assert.Equal(stored.Id, replaced.Id);
				Assert.Equal(20.0, Corners(replaced.PolygonRawData).Max(c => c.Item1));

				// A plan without GeoJSON reports it in the status and stores no polygon.
				PressCreateShapes(form, bare.Id);
				PumpUntil(() => status.Text.Contains("No geojson data found for the selected level"));
				Assert.Null(Wait(() => _data.GetLevelPolygonsByIdAsync(bare.Id, bare.WorkspaceId)));
			}
			finally
			{
				XtraMessageBox.ShowMessage = savedShow;
			}
		}

		[Fact]
		public void DeletedPlanIsGoneAfterSaving()
		{
			Wait(async () => { await _data.ProcessChangesAsync(new[] { NewPlan(_level) }); return 0; });
			var form = Open();
			Assert.Equal(1, Field<GridView>(form, "levelPlansView").RowCount);
			// The delete acts on the one listed plan; Save must then remove it from the store.
			Field<Button>(form, "deleteButton").PerformClick();
			Save(form);

			Assert.Empty(Wait(() => _data.GetLevelPlanDataForLevel(_level, null)));
		}

		[Fact]
		public async Task PlansOfTwoLevelsOnOneDayKeepTheirOwnPdfs()
		{
			var plan = NewPlan(_level);
			var other = NewPlan(Guid.NewGuid());
			// Both plans share a day and so the same file name, so the lookup must tell them apart
			// by level and plan id.
			other.Date = plan.Date;
			other.LevelPlanPdfBytes = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 other plan");
			await _data.ProcessChangesAsync(new[] { plan, other });

			Assert.Equal(_pdf, await _data.GetLevelPlanPdf(_level, plan.Id, $"{plan.Date:yyyy-MM-dd}.pdf", plan.Date));
		}

		[Fact]
		public async Task PlanPdfComesFromTheCacheWithoutTheServerTheSecondTime()
		{
			string savedUrl = AppConfig.ApiURL;
			bool savedOnline = AppConfig.OnlineMode;
			// This test starts its own server, so it can stop it mid-test; AppConfig is restored
			// and saved in the finally.
			var api = new ApiServerFixture();
			try
			{
				AppConfig.OnlineMode = true;
				_data.SetUrl(api.Url);
				var email = $"plans{Guid.NewGuid():N}@example.com";
				Assert.True(await _data.UserRegistration(new RegisterRequestDto { Firstname = "Ann", LastName = "Lee", Email = email, Password = "Str0ng!Pass#2026" }));
				Assert.True(await _data.LoginAsync(email, "Str0ng!Pass#2026"));
				var plan = NewPlan(_level);
				await _data.ProcessChangesAsync(new[] { plan });
				string name = $"{plan.Date:yyyy-MM-dd}.pdf";
				// The cached copy at CacheDir/level/name is removed, so the first fetch cannot
				// come from it.
				File.Delete(Path.Combine(LevelPlanCache.CacheDir, _level.ToString(), name));

				Assert.Equal(_pdf, await _data.GetLevelPlanPdf(_level, plan.Id, name, plan.Date));
				// With the server stopped, the second fetch can only succeed from the copy the
				// first one cached; api is nulled so the finally does not dispose it twice.
				api.Dispose();
				api = null;
				Assert.Equal(_pdf, await _data.GetLevelPlanPdf(_level, plan.Id, name, plan.Date));
			}
			finally
			{
				api?.Dispose();
				AppConfig.ApiURL = savedUrl;
				AppConfig.OnlineMode = savedOnline;
				AppConfig.Save();
			}
		}
	}
}
