using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using ChasmCommon.Annotations;
using ChasmCommon.Expected;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Filtering;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Layout;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using BralaNex.Model;
using BralaNex.Utils;

namespace BralaNex.DataAccess {
	public partial class NotesDataAccess : INotesDataAccess {
		/// <summary>
		/// The station photo formats, by file extension, with their content type.
		/// </summary>
		public IReadOnlyDictionary<string, string> SupportedImageFormats {
			get {
				return new Dictionary<string, string> {
					[".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".png"] = "image/png", [".bmp"] = "image/bmp", [".gif"] = "image/gif"
				};
			}
		}

		/// <summary>
		/// Stores a station's photo: online on the server, offline in the image cache with the
		/// station flagged for a later upload. Answers the updated station and the bytes.
		/// </summary>
		public async Task<ValueTuple<StationDataModel, byte[]>> UpdateStationImageApi(int stationId, DateTime imageDate, byte[] imageBytes, string fileName) {
			StationDataModel station;
			if (OnlineMode) {
				var content = new MultipartFormDataContent {
					{ new ByteArrayContent(imageBytes), "Image", fileName },
					{ new StringContent(imageDate.ToString("o")), "ImageDate" }
				};
				var row = (JObject)await ServerDatabaseHelper.SendAsync(HttpMethod.Put, $"/api/v1/stations/{stationId}/image", content);
				station = ServerDatabaseHelper.FromJson<StationDataModel>(row);
				await StationImageCache.GetOrUpdateStationImageAsync(stationId, fileName, imageDate, false, () => Task.FromResult(imageBytes));
			} else {
				station = await GetRow<StationDataModel>(stationId.ToString());
				if (station == null)
					return default;
				await StationImageCache.AddOfflineStationImageAsync(stationId, imageDate, imageBytes, fileName);
				station.UpdatingImage = true;
				station.RequiresSync = true;
			}
			station.ImageUrl = OnlineMode ? station.ImageUrl : fileName;
			station.ImageUpdatedAt = imageDate;
			lock (_dbLock)
				Db.InsertOrReplace(station);
			ResetOfflineCaches();
			return (station, imageBytes);
		}

		/// <summary>
		/// The licence calls answer the server's licence, kept in NoteLicense; a refusal or a
		/// failure answers a licence that is not authorised, with the reason in StatusMessage.
		/// </summary>
		public async Task<LicenseReturnDTO> LicenseStatusApi() {
			return await LicenseCallAsync(HttpMethod.Get, "/api/v1/license/status");
		}

		public async Task<LicenseReturnDTO> LicenseRefreshApi() {
			return await LicenseCallAsync(HttpMethod.Post, "/api/v1/license/refresh");
		}

		public async Task<LicenseReturnDTO> LicenseActivateApi(LicenseActivationDTO activationInfo) {
			return await LicenseCallAsync(HttpMethod.Post, "/api/v1/license/activate", activationInfo);
		}

		/// <summary>
		/// The account calls answer whether the server accepted the request.
		/// </summary>
		public async Task<bool> AdminPasswordReset(AdminPasswordResetDto request) {
			return await PostAccountAsync("/api/auth/admin-reset-password", request);
		}

		public async Task<bool> UserRequestPasswordResetEmail(PasswordResetRequestDto request) {
			return await RequestPasswordReset(request);
		}

		public async Task<bool> UserRegistration(RegisterRequestDto request) {
			return await PostAccountAsync("/api/auth/register", request);
		}

		public async Task<bool> UserSelfPasswordChange(SelfPasswordChangeDto request) {
			return await ChangeMyPassword(request);
		}

		public async Task<bool> UserLogout() {
			bool done = await _api.Logout();
			if (done) {
				_currentUser.ClearUserInfo();
				_currentUser.SaveUserInfoToUserSettings();
			}
			return done;
		}

		public async Task<LicenseReturnDTO> LicenseReleaseApi() {
			return await LicenseCallAsync(HttpMethod.Post, "/api/v1/license/release");
		}

		private void ProcessResponseErrors(Exception ex, string meth) {
			_logger.Error(ex, $"{meth} failed");
		}

		private async Task LoadSchemaVersionAndUpdateAsync() {
			await LoadSchemaVersionAndMigrateAsync();
		}

		public void ShowErrorsToUser(List<ChangeProcessingError> errors) {
			if (errors == null || errors.Count == 0)
				return;
			string text = string.Join(Environment.NewLine, errors.Select(e => $"{e.Operation} {e.ItemName}: {e.UserMessage}"));
			MessageBox.Show(text, "Changes not saved", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		/// <summary>
		/// Asks the user whether to go online and send the changes made offline.
		/// </summary>
		public bool UserConfirmSwapToOnline() {
			var (records, stations) = GetSyncRequiredCounts();
			return MessageBox.Show($"Go online? {records} record(s) and {stations} station(s) changed offline will be sent to the server.",
				"Go online", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		/// <summary>
		/// Set by Initialize and by switching modes.
		/// </summary>
		public bool OnlineMode { get; private set; }

		/// <summary>
		/// True when an action must stop: online without a signed-in user, or, for an action that
		/// needs a licence, without an authorised licence.
		/// </summary>
		public async Task<bool> ExitBeforeProcessing(bool actionRequiresLicense = false) {
			var errors = new List<ChangeProcessingError>();
			if (OnlineMode && !await EnsureOnlineReadyOrExit("Action", errors, actionRequiresLicense)) {
				ShowErrorsToUser(errors);
				return true;
			}
			if (actionRequiresLicense && !(NoteLicense?.IsAuthorised ?? false)) {
				MessageBox.Show(NoteLicense?.StatusMessage ?? "This action needs an activated licence.", "Licence", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Both overloads answer true when online work can go on: the server is used and the user's
		/// session is valid.
		/// </summary>
		private bool EnsureOnlineReadyOrExit() {
			return OnlineMode && _api.IsLoggedIn();
		}

		private async Task<bool> EnsureOnlineReadyOrExit(string what, List<ChangeProcessingError> errs, bool actionRequiresLicense = false) {
			if (OnlineMode && await _api.CheckAccessToken()) {
				if (!actionRequiresLicense || (await LicenseStatusApi()).IsAuthorised)
					return true;
				errs.Add(new ChangeProcessingError { Operation = what, UserMessage = NoteLicense?.StatusMessage ?? "No licence." });
				return false;
			}
			errs.Add(new ChangeProcessingError { Operation = what, UserMessage = "Not signed in to the server." });
			return false;
		}

		public void CheckForSchemaUpdates(SQLiteConnection db, int currentVersion) {
			db.CreateTable<SyncInfo>();
			// CreateTable also adds the columns a newer model has, so it brings an older file up to date.
			foreach (var type in StoredTypes)
				db.CreateTable(type);
			if (currentVersion < SchemaVersion)
				db.Execute($"PRAGMA user_version = {SchemaVersion}");
		}

		/// <summary>
		/// Whether the local file holds site data to work with offline.
		/// </summary>
		public bool HasOfflineData { get { lock (_dbLock) return Db.Table<MineDataModel>().Count() > 0 || Db.Table<StationDataModel>().Count() > 0; } }

		/// <summary>
		/// Works from the local file from now on, without sending anything.
		/// </summary>
		public void SetOfflineMode() {
			OnlineMode = false;
			ResetOfflineCaches();
		}

		private void ResetOfflineCaches() {
			_lookupCache.Clear();
		}

		/// <summary>
		/// The time of the last complete sync, kept in SyncInfo.
		/// </summary>
		public DateTime? GetLastSyncTimeUtc() {
			lock (_dbLock)
				return Db.Find<SyncInfo>(1)?.LastSync;
		}

		public DateTime? LastSyncTime { get {return GetLastSyncTimeUtc()?.ToLocalTime(); } }

		/// <summary>
		/// Sends every change made offline, then reads all tables from the server again. Answers the
		/// errors met; an empty list when all went through.
		/// </summary>
		public async Task<List<ChangeProcessingError>> RunOfflineSync() {
			var errors = new List<ChangeProcessingError>();
			if (!await EnsureOnlineReadyOrExit("Sync", errors))
				return errors;
			foreach (var type in StoredTypes.Where(t => t != typeof(StationDataModel) && t != typeof(RecordDataModel) && t != typeof(LevelPlanDataModel)
				&& t != typeof(SelectedRecordTypeDataModel) && t != typeof(VelocityMeasurementDataModel) && t != typeof(ManagerDataModel)))
				errors.AddRange(await SyncChangeHistoryAsync(ServerDatabaseHelper.TableName(type)));
			errors.AddRange(await SyncStationsAsync());
			errors.AddRange(await SyncRecordsAsync());
			errors.AddRange(await SyncLevelPlanFilesAsync());
			errors.AddRange(await SyncStationImagesAsync());
			if (errors.Count == 0) {
				lock (_dbLock)
					Db.InsertOrReplace(new SyncInfo { Id = 1, LastSync = DateTime.UtcNow });
			}
			ResetOfflineCaches();
			return errors;
		}

		/// <summary>
		/// After a sync that met errors, asks whether to drop the local changes that failed and take
		/// the server's rows instead; answers true when there is nothing left to keep.
		/// </summary>
		private async Task<bool> ConfirmDiscardFailedUpdates(List<ChangeProcessingError> preErrors, List<ChangeProcessingError> postErrors) {
			var errors = (preErrors ?? new List<ChangeProcessingError>()).Concat(postErrors ?? new List<ChangeProcessingError>()).ToList();
			if (errors.Count == 0)
				return true;
			ShowErrorsToUser(errors);
			if (MessageBox.Show("Some changes made offline could not be sent. Discard them and use the server's data?", "Sync",
				MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return false;
			lock (_dbLock)
				Db.RunInTransaction(() => {
					foreach (var type in StoredTypes) {
						string table = ServerDatabaseHelper.TableName(type);
						Db.Execute($"DELETE FROM \"{table}\" WHERE OfflineEntry = 1");
						Db.Execute($"UPDATE \"{table}\" SET RequiresSync = 0");
					}
				});
			foreach (var type in StoredTypes.Where(t => t != typeof(LevelPlanDataModel) && t != typeof(ManagerDataModel)))
				await RefreshTableAsync(type);
			return true;
		}

		/// <summary>
		/// Sends the pending rows of one table: new and changed ones, then deleted ones.
		/// </summary>
		private async Task<List<ChangeProcessingError>> SyncForeignTableAsync<T>(string tableName) where T : TrackChangeProperties, new() {
			List<T> pending;
			lock (_dbLock)
				pending = Db.Table<T>().Where(x => x.RequiresSync || x.OfflineEntry).ToList();
			var errors = await SyncWithGenerationalIdRemapSafeAsync(pending.Where(x => !x.IsDeleted || x.OfflineEntry).ToList());
			errors.AddRange(await SyncDeletesForTableAsync<T>(tableName));
			return errors;
		}

		private async Task<List<ChangeProcessingError>> SyncDeletesForTableAsync<T>(string tableName) where T : TrackChangeProperties, new() {
			var errors = new List<ChangeProcessingError>();
			List<T> deleted;
			lock (_dbLock)
				deleted = Db.Table<T>().Where(x => x.IsDeleted && x.RequiresSync && !x.OfflineEntry).ToList();
			foreach (var row in deleted) {
				try {
					await ServerDatabaseHelper.DeleteAsync(row);
					lock (_dbLock)
						Db.InsertOrReplace(row, typeof(T));
				} catch (Exception ex) {
					errors.Add(SyncError("Delete", tableName, row, ex));
				}
			}
			return errors;
		}

		/// <summary>
		/// Stations refer to mines by integer id; records follow the station ids the server gives.
		/// </summary>
		private async Task<List<ChangeProcessingError>> SyncStationsAsync() {
			var errors = await SyncWithGenerationalIdRemapCoreAsync<StationDataModel, RecordDataModel>(
				s => s.Id, r => r.StationId, (r, id) => r.StationId = id, "Station");
			errors.AddRange(await SyncForeignTableAsync<StationDataModel>("Stations"));
			return errors;
		}

		/// <summary>
		/// Records and their measurements, which follow the record ids the server gives.
		/// </summary>
		private async Task<List<ChangeProcessingError>> SyncRecordsAsync() {
			var errors = await SyncStationHistoryAsync("Records");
			errors.AddRange(await SyncChangeHistoryAsync("SelectedRecordTypes"));
			errors.AddRange(await SyncChangeHistoryAsync("VelocityMeasurements"));
			await RefreshStationHistoryAsync("Records");
			return errors;
		}

		/// <summary>
		/// Sends new and changed rows. A row made offline gets the server's id, and every local row
		/// that refers to it follows, in one transaction per row, so no reference is left behind.
		/// </summary>
		private async Task<List<ChangeProcessingError>> SyncWithGenerationalIdRemapSafeAsync<TSource>(IList<TSource> list) where TSource : TrackChangeProperties, new() {
			var errors = new List<ChangeProcessingError>();
			foreach (var row in list) {
				object oldKey = ServerDatabaseHelper.KeyOf(row);
				try {
					if (row.OfflineEntry)
						await ServerDatabaseHelper.InsertAsync(row);
					else
						await ServerDatabaseHelper.UpdateAsync(row);
					if (row.IsDeleted)
						await ServerDatabaseHelper.DeleteAsync(row);
					object newKey = ServerDatabaseHelper.KeyOf(row);
					lock (_dbLock)
						Db.RunInTransaction(() => {
							if (!Equals(oldKey, newKey))
								RemapLocalId(typeof(TSource), oldKey, newKey);
							Db.InsertOrReplace(row, typeof(TSource));
						});
				} catch (Exception ex) {
					errors.Add(SyncError(row.OfflineEntry ? "Add" : "Update", ServerDatabaseHelper.TableName(typeof(TSource)), row, ex));
				}
			}
			return errors;
		}

		/// <summary>
		/// Sends the rows made offline of TSource and moves the TOriginal rows that refer to them (read
		/// with getOrigIdForThis, written with setOrigIdForThis) to the ids the server gave;
		/// remapOriginMorePostPass gets the old-to-new id map for further rows, and the TSource table
		/// is read again afterwards (or originRefreshOverride runs instead).
		/// </summary>
		private async Task<List<ChangeProcessingError>> SyncWithGenerationalIdRemapCoreAsync<TSource, TOriginal>(Func<TSource, int> getIdAll, Func<TOriginal, int?> getOrigIdForThis, Action<TOriginal, int> setOrigIdForThis, string identityHint, Action<IDictionary<int, int>> remapOriginMorePostPass = null, Func<Task> originRefreshOverride = null) where TSource : TrackChangeProperties, new() where TOriginal : TrackChangeProperties, new() {
			var errors = new List<ChangeProcessingError>();
			var map = new Dictionary<int, int>();
			List<TSource> made;
			lock (_dbLock)
				made = Db.Table<TSource>().Where(x => x.OfflineEntry).ToList();
			foreach (var row in made) {
				int oldId = getIdAll(row);
				try {
					await ServerDatabaseHelper.InsertAsync(row);
					if (row.IsDeleted)
						await ServerDatabaseHelper.DeleteAsync(row);
					map[oldId] = getIdAll(row);
					lock (_dbLock)
						Db.RunInTransaction(() => {
							Db.Execute($"DELETE FROM \"{ServerDatabaseHelper.TableName(typeof(TSource))}\" WHERE Id = ?", oldId);
							Db.InsertOrReplace(row, typeof(TSource));
						});
				} catch (Exception ex) {
					errors.Add(SyncError("Add", identityHint, row, ex));
				}
			}
			lock (_dbLock)
				Db.RunInTransaction(() => {
					foreach (var original in Db.Table<TOriginal>().ToList()) {
						int? refId = getOrigIdForThis(original);
						if (refId.HasValue && map.TryGetValue(refId.Value, out int newId)) {
							setOrigIdForThis(original, newId);
							Db.InsertOrReplace(original, typeof(TOriginal));
						}
					}
				});
			remapOriginMorePostPass?.Invoke(map);
			if (originRefreshOverride != null)
				await originRefreshOverride();
			else if (errors.Count == 0)
				await RefreshTableAsync(typeof(TSource));
			return errors;
		}

		/// <summary>
		/// Sends the records made offline, with their measurements following the new record ids,
		/// then the other pending records.
		/// </summary>
		private async Task<List<ChangeProcessingError>> SyncStationHistoryAsync(string tableName) {
			var errors = await SyncWithGenerationalIdRemapCoreAsync<RecordDataModel, SelectedRecordTypeDataModel>(
				r => (int)r.Id, v => (int)v.RecordId, (v, id) => v.RecordId = id, tableName,
				map => { foreach (var pair in map) RemapLocalId(typeof(RecordDataModel), pair.Key, pair.Value, true); },
				() => Task.CompletedTask);
			errors.AddRange(await SyncForeignTableAsync<RecordDataModel>(tableName));
			return errors;
		}

		/// <summary>
		/// Reads the records and their measurements from the server again.
		/// </summary>
		private async Task RefreshStationHistoryAsync(string tableName) {
			await RefreshChangeHistoryAsync(tableName);
			await RefreshChangeHistoryAsync("SelectedRecordTypes");
			await RefreshChangeHistoryAsync("VelocityMeasurements");
		}

		/// <summary>
		/// Sends the pending changes of the table with this name.
		/// </summary>
		private async Task<List<ChangeProcessingError>> SyncChangeHistoryAsync(string tableName) {
			var type = StoredTypes.First(t => ServerDatabaseHelper.TableName(t) == tableName);
			var method = GetType().GetMethod(nameof(SyncForeignTableAsync), BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(type);
			return await (Task<List<ChangeProcessingError>>)method.Invoke(this, new object[] { tableName });
		}

		/// <summary>
		/// Reads the table with this name from the server again.
		/// </summary>
		private async Task RefreshChangeHistoryAsync(string tableName) {
			await RefreshTableAsync(StoredTypes.First(t => ServerDatabaseHelper.TableName(t) == tableName));
		}

		/// <summary>
		/// Gives a row made offline the server's id, in its table and in every column that refers to
		/// it; referencesOnly leaves the row itself alone.
		/// </summary>
		private void RemapLocalId(Type type, object oldKey, object newKey, bool referencesOnly = false) {
			if (!referencesOnly)
				Db.Execute($"DELETE FROM \"{ServerDatabaseHelper.TableName(type)}\" WHERE Id = ?", oldKey);
			if (References.TryGetValue(type, out var refs))
				foreach (var (table, column) in refs)
					Db.Execute($"UPDATE \"{ServerDatabaseHelper.TableName(table)}\" SET \"{column}\" = ? WHERE \"{column}\" = ?", newKey, oldKey);
		}

		private static ChangeProcessingError SyncError(string operation, string table, object row, Exception ex) =>
			new ChangeProcessingError { Operation = operation, ItemName = $"{table} {row}", UserMessage = ex.Message, FullError = ex.ToString() };

		/// <summary>
		/// Sends the level plans changed offline, with the PDFs kept in the cache, then reads the
		/// plans from the server again.
		/// </summary>
		public async Task<List<ChangeProcessingError>> SyncLevelPlanFilesAsync() {
			var errors = new List<ChangeProcessingError>();
			List<LevelPlanDataModel> pending;
			lock (_dbLock)
				pending = Db.Table<LevelPlanDataModel>().Where(p => p.RequiresSync || p.OfflineEntry).ToList();
			foreach (var plan in pending) {
				try {
					if (plan.OfflineEntry || !plan.IsDeleted)
						await SendLevelPlanAsync(plan, plan.OfflineEntry ? "Add" : "Update");
					if (plan.IsDeleted)
						await SendLevelPlanAsync(plan, "Delete");
					lock (_dbLock)
						Db.InsertOrReplace(plan);
				} catch (Exception ex) {
					errors.Add(SyncError("Sync", "LevelPlans", plan, ex));
				}
			}
			try {
				await RefreshLevelPlansAsync();
			} catch (Exception ex) {
				errors.Add(SyncError("Read", "LevelPlans", "", ex));
			}
			return errors;
		}

		/// <summary>
		/// Sends the station photos taken offline, downloads the photos the cache lacks or holds in an
		/// older version, and clears out files and manifest entries of stations that are gone.
		/// </summary>
		public async Task<List<ChangeProcessingError>> SyncStationImagesAsync() {
			var errors = new List<ChangeProcessingError>();
			var manifest = await StationImageCache.LoadManifestAsync();
			List<StationDataModel> stations;
			lock (_dbLock)
				stations = Db.Table<StationDataModel>().Where(s => !s.IsDeleted).ToList();
			foreach (var station in stations.Where(s => s.UpdatingImage)) {
				var entry = manifest.Stations.FirstOrDefault(e => e.StationId == station.Id);
				string path = StationImageCache.GetImageFilePath(entry?.ImagePath);
				try {
					if (path != null && System.IO.File.Exists(path)) {
						var content = new MultipartFormDataContent {
							{ new ByteArrayContent(System.IO.File.ReadAllBytes(path)), "Image", entry.ImagePath },
							{ new StringContent(entry.ImageDate.ToString("o")), "ImageDate" }
						};
						var row = (JObject)await ServerDatabaseHelper.SendAsync(HttpMethod.Put, $"/api/v1/stations/{station.Id}/image", content);
						var updated = ServerDatabaseHelper.FromJson<StationDataModel>(row);
						updated.UpdatingImage = false;
						entry.OfflineAdded = false;
						lock (_dbLock)
							Db.InsertOrReplace(updated);
					}
				} catch (Exception ex) {
					errors.Add(SyncError("Upload image", "Stations", station, ex));
				}
			}
			await StationImageCache.SaveManifestAsync(manifest);
			errors.AddRange(VerifyImagesOnDisk(stations, manifest));
			errors.AddRange(await DownloadImagesListAsync(stations.Where(s => !string.IsNullOrEmpty(s.ImageUrl) && s.ImageUpdatedAt != null).ToList(), manifest));
			errors.AddRange(DeleteOrphanedImages(stations));
			errors.AddRange(await PruneOrphanManifestEntriesAsync(manifest));
			return errors;
		}

		/// <summary>
		/// Downloads the photos of these stations into the cache.
		/// </summary>
		private async Task<List<ChangeProcessingError>> DownloadImagesById(List<StationDataModel> stationsToUpdate, StationImageManifest manifest) {
			var errors = new List<ChangeProcessingError>();
			foreach (var station in stationsToUpdate) {
				try {
					using (var image = await StationImageCache.GetOrUpdateStationImageAsync(station.Id, StationImageFileName(station), station.ImageUpdatedAt.Value, false,
						() => ServerDatabaseHelper.GetBytesAsync($"/api/v1/stations/{station.Id}/image"))) {
						if (image == null)
							errors.Add(new ChangeProcessingError { Operation = "Download image", ItemName = station.StationName, UserMessage = "The server has no photo for this station." });
					}
				} catch (Exception ex) {
					errors.Add(SyncError("Download image", "Stations", station, ex));
				}
			}
			return errors;
		}

		/// <summary>
		/// Downloads the photos the cache lacks, or holds from another day than the server's.
		/// </summary>
		private async Task<List<ChangeProcessingError>> DownloadImagesListAsync(List<StationDataModel> stationsToUpdate, StationImageManifest manifest) {
			var stale = stationsToUpdate.Where(s => {
				var entry = manifest.Stations.FirstOrDefault(e => e.StationId == s.Id);
				return entry == null || entry.ImageDate.Date != s.ImageUpdatedAt.Value.Date
					|| !System.IO.File.Exists(StationImageCache.GetImageFilePath(entry.ImagePath));
			}).ToList();
			return await DownloadImagesById(stale, manifest);
		}

		/// <summary>
		/// Drops manifest entries whose file is missing, so the photo is downloaded again.
		/// </summary>
		private IEnumerable<ChangeProcessingError> VerifyImagesOnDisk(IEnumerable<StationDataModel> stations, StationImageManifest manifest) {
			var errors = new List<ChangeProcessingError>();
			foreach (var entry in manifest.Stations.ToList()) {
				if (!System.IO.File.Exists(StationImageCache.GetImageFilePath(entry.ImagePath) ?? "")) {
					manifest.Stations.Remove(entry);
					if (entry.OfflineAdded)
						errors.Add(new ChangeProcessingError { Operation = "Image", ItemName = $"Station {entry.StationId}", UserMessage = "The photo taken offline is missing from the cache." });
				}
			}
			return errors;
		}

		/// <summary>
		/// Deletes cached photo files that belong to no station kept here.
		/// </summary>
		private IEnumerable<ChangeProcessingError> DeleteOrphanedImages(List<StationDataModel> stations) {
			var errors = new List<ChangeProcessingError>();
			if (!System.IO.Directory.Exists(StationImageCache.CacheDir))
				return errors;
			var kept = new HashSet<string>(stations.Select(StationImageFileName).Concat(stations.Select(s => s.ImageUrl)).Where(n => n != null), StringComparer.OrdinalIgnoreCase);
			foreach (var file in System.IO.Directory.GetFiles(StationImageCache.CacheDir).Where(f => !f.EndsWith(".json", StringComparison.OrdinalIgnoreCase))) {
				if (kept.Contains(System.IO.Path.GetFileName(file)))
					continue;
				try {
					System.IO.File.Delete(file);
				} catch (Exception ex) {
					errors.Add(SyncError("Delete image", "Stations", file, ex));
				}
			}
			return errors;
		}

		/// <summary>
		/// Removes manifest entries of stations that are no longer kept.
		/// </summary>
		private async Task<List<ChangeProcessingError>> PruneOrphanManifestEntriesAsync(StationImageManifest manifest) {
			HashSet<int> ids;
			lock (_dbLock)
				ids = new HashSet<int>(Db.Table<StationDataModel>().Where(s => !s.IsDeleted).ToList().Select(s => s.Id));
			manifest.Stations.RemoveAll(e => !ids.Contains(e.StationId));
			await StationImageCache.SaveManifestAsync(manifest);
			return new List<ChangeProcessingError>();
		}

		/// <summary>
		/// The cache file name of a station's photo downloaded from the server.
		/// </summary>
		private static string StationImageFileName(StationDataModel station) =>
			$"station_{station.Id}.jpg";

		/// <summary>
		/// Reads every table from the server into the local file, then works offline.
		/// </summary>
		public async Task<List<ChangeProcessingError>> GoOfflineMode() {
			var errors = new List<ChangeProcessingError>();
			if (OnlineMode) {
				foreach (var type in StoredTypes.Where(t => t != typeof(LevelPlanDataModel) && t != typeof(ManagerDataModel))) {
					try {
						await RefreshTableAsync(type);
					} catch (Exception ex) {
						errors.Add(SyncError("Read", ServerDatabaseHelper.TableName(type), "", ex));
					}
				}
				try {
					await RefreshLevelPlansAsync();
				} catch (Exception ex) {
					errors.Add(SyncError("Read", "LevelPlans", "", ex));
				}
				errors.AddRange(await SyncStationImagesAsync());
			}
			SetOfflineMode();
			AppConfig.OnlineMode = false;
			AppConfig.Save();
			return errors;
		}

		/// <summary>
		/// Goes online when the server answers and the user is signed in, and sends what was changed
		/// offline; stays offline when the sync failed and the user keeps the local changes.
		/// </summary>
		public async Task<List<ChangeProcessingError>> GoOnlineMode() {
			var errors = new List<ChangeProcessingError>();
			if (!await CheckApiHealthAsync()) {
				errors.Add(new ChangeProcessingError { Operation = "Go online", UserMessage = "The server does not answer." });
				return errors;
			}
			OnlineMode = true;
			if (!_api.IsLoggedIn())
				_api.InitializeTokens();
			errors.AddRange(await RunOfflineSync());
			if (errors.Count > 0 && !await ConfirmDiscardFailedUpdates(errors, null)) {
				SetOfflineMode();
				return errors;
			}
			AppConfig.OnlineMode = true;
			AppConfig.Save();
			ResetOfflineCaches();
			return errors;
		}

		/// <summary>
		/// How many records and how many stations wait to be sent to the server.
		/// </summary>
		public (int recordCount, int stationCount) GetSyncRequiredCounts() {
			lock (_dbLock)
				return (Db.Table<RecordDataModel>().Count(r => r.RequiresSync || r.OfflineEntry),
					Db.Table<StationDataModel>().Count(s => s.RequiresSync || s.OfflineEntry));
		}

		/// <summary>
		/// Saves the new, changed and deleted items of a list (a deleted item stays in the list with
		/// IsDeleted set), after asking when confirmPrompt is set; errors are shown to the user.
		/// </summary>
		public async Task ProcessChangesAsync<T>
		(
			IList<T> items,
			bool confirmPrompt = false
		) where T : class, ITracksStateChange {
			if (confirmPrompt && MessageBox.Show("Save the changes?", "Save", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			ShowErrorsToUser(await ProcessChangesRawAsync(items));
		}

		private async Task<List<ChangeProcessingError>> ProcessChangesRawAsync<T>(IList<T> items) where T : class, ITracksStateChange {
			var errors = new List<ChangeProcessingError>();
			errors.AddRange(await ProcessAddedItems(items.Where(x => x.IsNew && !x.IsDeleted).ToList()));
			errors.AddRange(await ProcessModifiedItems(items.Where(x => !x.IsNew && x.IsModified && !x.IsDeleted).ToList()));
			errors.AddRange(await ProcessDeletedItems(items.Where(x => !x.IsNew && x.IsDeleted).ToList()));
			return errors;
		}

		/// <summary>
		/// The add, modify and delete entry points send the items to the web service when online or
		/// when forceApi is set, and otherwise store them in the local file for a later sync.
		/// </summary>
		public async Task<List<ChangeProcessingError>> ProcessModifiedItems<T>
		(
			IEnumerable<T> modifiedItems,
			bool forceApi = false
		) where T : class, ITracksStateChange {
			ResetOfflineCaches();
			await CachePlanPdfsAsync(modifiedItems);
			return OnlineMode || forceApi ? await HandleOnlineModifications(modifiedItems) : HandleOfflineModifications(modifiedItems);
		}

		private List<ChangeProcessingError> HandleOfflineModifications<TTableAdapter>(IEnumerable<TTableAdapter> modifiedItems) where TTableAdapter : class, ITracksStateChange {
			return StoreLocally(modifiedItems, "Update", item => {
				item.RequiresSync = true;
				LocalDatabaseHelper.Update(item, Db);
			});
		}

		private async Task<List<ChangeProcessingError>> HandleOnlineModifications<TTableAdapter>(IEnumerable<TTableAdapter> modifiedItems) where TTableAdapter : class, ITracksStateChange {
			return await SendToServerAsync(modifiedItems, "Update", ServerDatabaseHelper.UpdateAsync, LocalDatabaseHelper.Update);
		}

		public async Task<List<ChangeProcessingError>> ProcessAddedItems<T>
		(
			IEnumerable<T> addedItems,
			bool forceApi = false
		) where T : class, ITracksStateChange {
			ResetOfflineCaches();
			await CachePlanPdfsAsync(addedItems);
			return OnlineMode || forceApi ? await HandleOnlineNewItems(addedItems) : HandleOfflineNewItems(addedItems);
		}

		private List<ChangeProcessingError> HandleOfflineNewItems<TTableAdapter>(IEnumerable<TTableAdapter> addedItems) where TTableAdapter : class, ITracksStateChange {
			return StoreLocally(addedItems, "Add", item => {
				item.RequiresSync = true;
				item.OfflineEntry = true;
				LocalDatabaseHelper.Insert(item, Db);
			});
		}

		private async Task<List<ChangeProcessingError>> HandleOnlineNewItems<TTableAdapter>(IEnumerable<TTableAdapter> addedItems) where TTableAdapter : class, ITracksStateChange {
			return await SendToServerAsync(addedItems, "Add", ServerDatabaseHelper.InsertAsync, LocalDatabaseHelper.Insert);
		}

		public async Task<List<ChangeProcessingError>> ProcessDeletedItems<T>
		(
			IEnumerable<T> deletedItems,
			bool forceApi = false
		) where T : class, ITracksStateChange {
			ResetOfflineCaches();
			return OnlineMode || forceApi ? await HandleOnlineDeleteItems(deletedItems) : HandleOfflineDeletedItems(deletedItems);
		}

		private List<ChangeProcessingError> HandleOfflineDeletedItems<TTableAdapter>(IEnumerable<TTableAdapter> deletedItems) where TTableAdapter : class, ITracksStateChange {
			return StoreLocally(deletedItems, "Delete", item => {
				item.RequiresSync = true;
				LocalDatabaseHelper.Delete(item, Db);
			});
		}

		private async Task<List<ChangeProcessingError>> HandleOnlineDeleteItems<TTableAdapter>(IEnumerable<TTableAdapter> deletedItems) where TTableAdapter : class, ITracksStateChange {
			return await SendToServerAsync(deletedItems, "Delete", ServerDatabaseHelper.DeleteAsync, LocalDatabaseHelper.Delete);
		}

		/// <summary>
		/// Brings back a deleted record.
		/// </summary>
		public async Task RecoverRecordAsync(long id) {
			await RecoverAsync<RecordDataModel>(id.ToString());
		}

		public async Task RecoverStationAsync(int id) {
			await RecoverAsync<StationDataModel>(id.ToString());
		}

		private async Task LoadSchemaVersionAndMigrateAsync() {
			await Task.Run(() => Db.ExecuteScalar<int>("PRAGMA user_version"));
		}
	}
}
