using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BralaNex.Utils;
using DevExpress.XtraGrid.Views.Grid;
using Xunit;

namespace BralaNex.Tests
{
	public class LevelPlanTests : WindowTests
	{
		private readonly Guid _level = Guid.NewGuid();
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
			var empty = grid.DataSource;
			form.Show();
			PumpUntil(() => grid.DataSource != empty);
			return form;
		}

		private static void Save(EditLevelPlans form)
		{
			Field<Button>(form, "saveButton").PerformClick();
			PumpUntil(() => form.IsDisposed);
		}

		private LevelPlanDataModel NewPlan(Guid level) =>
			new LevelPlanDataModel { Id = Guid.NewGuid(), LevelId = level, Date = new DateTime(2031, 1, 1).AddDays(new Random().Next(3000)), IsActive = true, LevelPlanPdfBytes = _pdf };

		[Fact]
		public void PlanAddedWithItsPdfIsStoredAndListedForItsLevelOnly()
		{
			var other = NewPlan(Guid.NewGuid());
			Wait(async () => { await _data.ProcessChangesAsync(new[] { other }); return 0; });

			var form = Open();
			var view = Field<GridView>(form, "levelPlansView");
			Assert.Equal(0, view.RowCount);
			view.AddNewRow();
			var plan = (LevelPlanDataModel)view.GetRow(0);
			plan.Date = new DateTime(2030, 6, 1);
			plan.LevelPlanPdfBytes = _pdf;
			Save(form);

			var stored = Assert.Single(Wait(() => _data.GetLevelPlanDataForLevel(_level, null)));
			Assert.Equal(plan.Id, stored.Id);
			Assert.Equal(other.Id, Assert.Single(Wait(() => _data.GetLevelPlanDataForLevel(other.LevelId, null))).Id);
			Assert.Equal(_pdf, Wait(() => _data.GetLevelPlanPdf(_level, stored.Id, "2030-06-01.pdf", stored.Date)));
		}

		[Fact]
		public void DeletedPlanIsGoneAfterSaving()
		{
			Wait(async () => { await _data.ProcessChangesAsync(new[] { NewPlan(_level) }); return 0; });
			var form = Open();
			Assert.Equal(1, Field<GridView>(form, "levelPlansView").RowCount);
			Field<Button>(form, "deleteButton").PerformClick();
			Save(form);

			Assert.Empty(Wait(() => _data.GetLevelPlanDataForLevel(_level, null)));
		}

		[Fact]
		public async Task PlanPdfComesFromTheCacheWithoutTheServerTheSecondTime()
		{
			string savedUrl = AppConfig.ApiURL;
			bool savedOnline = AppConfig.OnlineMode;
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
				File.Delete(Path.Combine(LevelPlanCache.CacheDir, name));

				Assert.Equal(_pdf, await _data.GetLevelPlanPdf(_level, plan.Id, name, plan.Date));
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
