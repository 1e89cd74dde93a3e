using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using BralaNex.Model;
using BralaNex.Utils;

namespace BralaNex.DataAccess
{
	/// <summary>
	/// Sign-in, settings and the calls that need the server, and the shared steps of saving.
	/// </summary>
	public partial class NotesDataAccess
	{
		/// <summary>
		/// Loads the settings last used: the API address and mode, and the signed-in user.
		/// </summary>
		public void LoadSettings()
		{
			AppConfig.Load();
			_currentUser.LoadUserInfoFromUserSettings();
		}

		/// <summary>
		/// Opens the local file, and goes online when online mode is set and the server answers;
		/// a saved session is then restored, and a user whose session has ended must sign in again.
		/// </summary>
		public async Task Initialize()
		{
			ServerDatabaseHelper.Api = _api;
			LoadSettings();
			await LoadSchemaVersionAndMigrateAsync();
			OnlineMode = AppConfig.OnlineMode && await CheckApiHealthAsync();
			if (OnlineMode)
			{
				await Task.Run(() => _api.InitializeTokens());
				if (!_api.IsLoggedIn())
					_currentUser.LoggedIn = false;
			}
			ResetOfflineCaches();
		}

		public void SetUrl(string baseUrl)
		{
			_api.SetUrl(baseUrl);
			AppConfig.Save();
		}

		/// <summary>
		/// Signs in through the API; the user's details and the session are kept for the next start.
		/// </summary>
		public async Task<bool> LoginAsync(string email, string password)
		{
			if (!await CheckApiHealthAsync())
				return false;
			bool done = await _api.LoginAsync(email, password, _currentUser);
			if (done)
			{
				ServerDatabaseHelper.Api = _api;
				OnlineMode = true;
				ResetOfflineCaches();
			}
			return done;
		}

		private async Task<bool> CheckApiHealthAsync()
		{
			if (string.IsNullOrWhiteSpace(MyLocalDb.GetApiBaseLink()))
				return false;
			try
			{
				return await _api.CheckAPIHealth();
			}
			catch (Exception ex)
			{
				ProcessResponseErrors(ex, nameof(CheckApiHealthAsync));
				return false;
			}
		}

		/// <summary>
		/// Shows the licence and lets the user try an activation.
		/// </summary>
		public void PromptForActivation()
		{
			using (var dialog = new LicenseActivation(this, NoteLicense))
			{
				dialog.ShowDialog();
				NoteLicense = dialog.NoteLicense;
			}
		}

		/// <summary>
		/// Adds the signed-in user's access token (renewed first when it has run out) to a client.
		/// </summary>
		private void SetAuthorizationHeader(HttpClient client)
		{
			if (_api.IsLoggedIn() && Task.Run(() => _api.CheckAccessToken()).GetAwaiter().GetResult())
				client.DefaultRequestHeaders.Add("Authorization", $"Bearer {_api.AccessToken}");
			client.DefaultRequestHeaders.Add("X-Software-ID", MyLocalDb.GetHddSerialNumber());
		}

		/// <summary>
		/// Posts an account request wrapped as {"Context": ...}; answers whether the server accepted it.
		/// </summary>
		private async Task<bool> PostAccountAsync(string endpoint, object request)
		{
			try
			{
				var content = new StringContent(JsonConvert.SerializeObject(new { Context = request }), Encoding.UTF8, "application/json");
				using var response = await _api.SendRequestAsync(HttpMethod.Post, endpoint, content);
				return response.IsSuccessStatusCode;
			}
			catch (Exception ex)
			{
				ProcessResponseErrors(ex, endpoint);
				return false;
			}
		}

		private async Task<LicenseReturnDTO> LicenseCallAsync(HttpMethod method, string endpoint, object body = null)
		{
			var licence = new LicenseReturnDTO { IsAuthorised = false };
			try
			{
				var content = body == null ? null : new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
				using var response = await _api.SendRequestAsync(method, endpoint, content);
				string json = await response.Content.ReadAsStringAsync();
				if (!string.IsNullOrWhiteSpace(json))
					JsonConvert.PopulateObject(json, licence);
				if (!response.IsSuccessStatusCode)
				{
					licence.IsAuthorised = false;
					licence.StatusMessage ??= $"{(int)response.StatusCode} {response.ReasonPhrase}";
				}
			}
			catch (Exception ex)
			{
				ProcessResponseErrors(ex, endpoint);
				licence.IsAuthorised = false;
				licence.StatusMessage = ex.Message;
			}
			NoteLicense = licence;
			return licence;
		}

		/// <summary>
		/// Stores items in the local file, with their child rows, flagged for a later sync.
		/// </summary>
		private List<ChangeProcessingError> StoreLocally<T>(IEnumerable<T> items, string operation, Action<TrackChangeProperties> store) where T : class, ITracksStateChange
		{
			var errors = new List<ChangeProcessingError>();
			foreach (var item in items.Cast<TrackChangeProperties>())
			{
				try
				{
					lock (_dbLock)
						Db.RunInTransaction(() =>
						{
							store(item);
							foreach (var child in ChildRows(item).Where(c => c.CollectionState != ObjectState.Active))
								child.RequiresSync = true;
							item.SaveOfflineChildRows(Db);
						});
					MarkSaved(item);
				}
				catch (Exception ex)
				{
					errors.Add(SyncError(operation, ServerDatabaseHelper.TableName(item.GetType()), item, ex));
				}
			}
			return errors;
		}

		/// <summary>
		/// Sends items to the server with their child rows, then keeps the server's state of them in
		/// the local file.
		/// </summary>
		private async Task<List<ChangeProcessingError>> SendToServerAsync<T>(IEnumerable<T> items, string operation,
			Func<TrackChangeProperties, Task> send, Action<TrackChangeProperties, SQLiteConnection> store) where T : class, ITracksStateChange
		{
			var errors = new List<ChangeProcessingError>();
			if (!await EnsureOnlineReadyOrExit(operation, errors))
				return errors;
			foreach (var item in items.Cast<TrackChangeProperties>())
			{
				try
				{
					if (item is LevelPlanDataModel plan)
						await SendLevelPlanAsync(plan, operation);
					else
						await send(item);
					if (operation != "Delete")
						await Task.Run(() => item.SaveOfflineChildRows(null));
					lock (_dbLock)
						Db.RunInTransaction(() =>
						{
							store(item, Db);
							item.SaveOfflineChildRows(Db);
						});
					MarkSaved(item);
				}
				catch (Exception ex)
				{
					ProcessResponseErrors(ex, operation);
					errors.Add(SyncError(operation, ServerDatabaseHelper.TableName(item.GetType()), item, ex));
				}
			}
			return errors;
		}

		/// <summary>
		/// The rows of the item's child lists (such as a record's measurements).
		/// </summary>
		private static IEnumerable<TrackChangeProperties> ChildRows(TrackChangeProperties item) =>
			ChildLists(item).SelectMany(l => l.OfType<TrackChangeProperties>()).ToList();

		/// <summary>
		/// The item's child lists (its BindingList properties that are set).
		/// </summary>
		private static IEnumerable<System.Collections.IList> ChildLists(TrackChangeProperties item) =>
			item.GetType().GetProperties()
				.Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(BindingList<>))
				.Select(p => p.GetValue(item) as System.Collections.IList).Where(l => l != null);

		/// <summary>
		/// Starts a new round of change tracking on a saved item and its child rows; deleted child
		/// rows leave the list.
		/// </summary>
		private static void MarkSaved(TrackChangeProperties item)
		{
			item.StartTrackingPerFieldChanges();
			foreach (var list in ChildLists(item))
			{
				foreach (var child in list.OfType<TrackChangeProperties>().ToList())
				{
					if (child.IsDeleted)
						list.Remove(child);
					else
						child.StartTrackingPerFieldChanges();
				}
			}
		}

		/// <summary>
		/// Brings back a deleted row, on the server when online.
		/// </summary>
		private async Task RecoverAsync<T>(string id) where T : TrackChangeProperties, new()
		{
			var row = await GetRow<T>(id);
			if (row == null || !row.IsDeleted)
				return;
			row.IsDeleted = false;
			if (OnlineMode)
				await ServerDatabaseHelper.UpdateAsync(row);
			else
				row.RequiresSync = true;
			lock (_dbLock)
				LocalDatabaseHelper.Update(row, Db);
			ResetOfflineCaches();
		}

		/// <summary>
		/// A level plan goes as a form with its PDF, to the plans endpoint.
		/// </summary>
		private async Task SendLevelPlanAsync(LevelPlanDataModel plan, string operation)
		{
			JToken row;
			if (operation == "Delete")
				row = await ServerDatabaseHelper.SendAsync(HttpMethod.Delete, $"/api/v1/levelplans/{plan.Id}");
			else
			{
				plan.SetIdIfNeeded();
				var content = (MultipartFormDataContent)plan.ToHttpContent();
				content.Add(new StringContent(plan.Id.ToString()), "Id");
				byte[] pdf = plan.LevelPlanPdfBytes ?? await CachedPlanPdfAsync(plan);
				if (pdf != null)
					content.Add(new ByteArrayContent(pdf), "Pdf", $"{plan.Date:yyyy-MM-dd}.pdf");
				row = operation == "Add" && plan.OfflineEntry
					? await ServerDatabaseHelper.SendAsync(HttpMethod.Post, "/api/v1/levelplans", content)
					: await ServerDatabaseHelper.SendAsync(HttpMethod.Put, $"/api/v1/levelplans/{plan.Id}", content);
			}
			plan.PlanUrl = (string)row?["planUrl"] ?? plan.PlanUrl;
			plan.UpdatedAt = DateTime.UtcNow;
			plan.RequiresSync = false;
			plan.OfflineEntry = false;
		}

		/// <summary>
		/// The PDF kept in the cache for this plan, if the cache holds this plan's file.
		/// </summary>
		private static async Task<byte[]> CachedPlanPdfAsync(LevelPlanDataModel plan)
		{
			var manifest = await LevelPlanCache.LoadManifestAsync();
			return manifest.Entries.TryGetValue(plan.LevelId, out var entry) && entry.LevelPlanId == plan.Id && System.IO.File.Exists(entry.PdfFilePath)
				? System.IO.File.ReadAllBytes(entry.PdfFilePath)
				: null;
		}

		/// <summary>
		/// Keeps the PDFs given with plans in the plan cache, so they open without the server.
		/// </summary>
		private static async Task CachePlanPdfsAsync<T>(IEnumerable<T> items)
		{
			foreach (var plan in items.OfType<LevelPlanDataModel>().Where(p => p.LevelPlanPdfBytes != null && !p.IsDeleted))
				await LevelPlanCache.GetOrUpdateLevelPlanPdfAsync(plan.LevelId, plan.Id, $"{plan.Date:yyyy-MM-dd}.pdf", plan.Date,
					() => Task.FromResult(plan.LevelPlanPdfBytes));
		}

		/// <summary>
		/// Reads the level plans from the server into the local file.
		/// </summary>
		private async Task RefreshLevelPlansAsync()
		{
			var rows = (await ServerDatabaseHelper.SendAsync(HttpMethod.Get, "/api/v1/levelplans")).Children<JObject>()
				.Select(r => ServerDatabaseHelper.FromJson(typeof(LevelPlanDataModel), r)).ToList();
			await RefreshTableAsync(typeof(LevelPlanDataModel), rows);
		}

		public async Task<byte[]> GetLevelPlanPdf(Guid levelId, Guid levelPlanId, string pdfFileName, DateTime planDate)
		{
			return await LevelPlanCache.GetOrUpdateLevelPlanPdfAsync(levelId, levelPlanId, pdfFileName, planDate,
				async () => OnlineMode ? await ServerDatabaseHelper.GetBytesAsync($"/api/v1/levelplans/{levelPlanId}/pdf") : null);
		}

		public async Task<Image> GetStationImage(int stationId, string imageFileName, DateTime? imageDate)
		{
			return await StationImageCache.GetOrUpdateStationImageAsync(stationId, imageFileName, imageDate ?? DateTime.MinValue, !OnlineMode,
				OnlineMode ? () => ServerDatabaseHelper.GetBytesAsync($"/api/v1/stations/{stationId}/image") : (Func<Task<byte[]>>)null);
		}

		/// <summary>
		/// Stores the host's model of a mine on the server (online only); without JSON given, the
		/// host's current model is taken.
		/// </summary>
		public async Task UploadMineModelAsync(int mineId, string modelJson)
		{
			modelJson ??= NoteCallbacks.GetCurrentMineModelJson?.Invoke();
			await ServerDatabaseHelper.SendAsync(HttpMethod.Put, $"/api/v1/mines/{mineId}/model", new StringContent(modelJson ?? "", Encoding.UTF8, "application/json"));
			await RefreshTableAsync(typeof(MineDataModel));
			ResetOfflineCaches();
		}

		public async Task DeleteMineModelFile(int mineId)
		{
			await ServerDatabaseHelper.SendAsync(HttpMethod.Delete, $"/api/v1/mines/{mineId}/model");
			await RefreshTableAsync(typeof(MineDataModel));
			ResetOfflineCaches();
		}

		/// <summary>
		/// Reads these records again from the server, with their measurements, into the local file.
		/// </summary>
		public async Task GetRecordsToSyncFromApi(List<RecordDataModel> items)
		{
			foreach (var item in items)
			{
				var fresh = await GetRow<RecordDataModel>(item.IdString);
				lock (_dbLock)
					Db.RunInTransaction(() =>
					{
						foreach (var child in ChildRows(fresh))
							Db.InsertOrReplace(child, child.GetType());
					});
			}
		}
	}
}
