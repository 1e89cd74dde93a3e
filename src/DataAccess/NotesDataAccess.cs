using System;
using System.Collections.Generic;
using System.Net.Http;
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
using SQLite;
using BralaNex.DataAccess.ExternalSource;
using BralaNex.DataAccess.NoteFormDataSetTableAdapters;
using BralaNex.Model;
using BralaNex.Utils;

namespace BralaNex.DataAccess {
	public partial class NotesDataAccess : INotesDataAccess {
		/// <summary>
		/// Always null here, so a caller must check for null before looking up a format by key.
		/// </summary>
		public IReadOnlyDictionary<string, string> SupportedImageFormats {
			get {
				return null;
			}
		}

		/// <summary>
		/// Returns the default tuple, so both the station model and the image bytes come back null
		/// and no image is stored.
		/// </summary>
		public async Task<ValueTuple<StationDataModel, byte[]>> UpdateStationImageApi(int stationId, DateTime imageDate, byte[] imageBytes, string fileName) {
			return default;
		}

		/// <summary>
		/// The three licence calls always complete with null, so callers must treat a null licence
		/// result as its own case, not read fields from it.
		/// </summary>
		public async Task<LicenseReturnDTO> LicenseStatusApi() {
			return null;
		}

		public async Task<LicenseReturnDTO> LicenseRefreshApi() {
			return null;
		}

		public async Task<LicenseReturnDTO> LicenseActivateApi(LicenseActivationDTO activationInfo) {
			return null;
		}

		/// <summary>
		/// The account calls always report false, so any caller branching on success takes its
		/// failure path.
		/// </summary>
		public async Task<bool> AdminPasswordReset(AdminPasswordResetDto request) {
			return false;
		}

		public async Task<bool> UserRequestPasswordResetEmail(PasswordResetRequestDto request) {
			return false;
		}

		public async Task<bool> UserRegistration(RegisterRequestDto request) {
			return false;
		}

		public async Task<bool> UserSelfPasswordChange(SelfPasswordChangeDto request) {
			return false;
		}

		public async Task<bool> UserLogout() {
			return false;
		}

		public async Task<LicenseReturnDTO> LicenseReleaseApi() {
			return null;
		}

		private void ProcessResponseErrors(Exception ex, string meth) {
			return;
		}

		private async Task LoadSchemaVersionAndUpdateAsync() {
			return;
		}

		public void ShowErrorsToUser(List<ChangeProcessingError> errors) {
			return;
		}

		/// <summary>
		/// Always true, so any flow gated on this confirmation goes ahead without asking.
		/// </summary>
		public bool UserConfirmSwapToOnline() {
			return true;
		}

		/// <summary>
		/// Only this class can set the mode; no method shown sets it, so it keeps its default of
		/// false.
		/// </summary>
		public bool OnlineMode { get; private set; }

		/// <summary>
		/// Always false, so callers that stop on a true result carry on whatever
		/// actionRequiresLicense holds.
		/// </summary>
		public async Task<bool> ExitBeforeProcessing(bool actionRequiresLicense = false) {
			return false;
		}

		/// <summary>
		/// The synchronous overload reports ready (true), while the async overload with the same
		/// name reports false; callers get opposite answers depending on which one they use.
		/// </summary>
		private bool EnsureOnlineReadyOrExit() {
			return true;
		}

		private async Task<bool> EnsureOnlineReadyOrExit(string what, List<ChangeProcessingError> errs, bool actionRequiresLicense = false) {
			return false;
		}

		public void CheckForSchemaUpdates(SQLiteConnection db, int currentVersion) {
			return;
		}

		/// <summary>
		/// Reports offline data as present whether or not any local data has been loaded.
		/// </summary>
		public bool HasOfflineData { get { return true; } }

		public void SetOfflineMode() {
			return;
		}

		private void ResetOfflineCaches() {
			return;
		}

		/// <summary>
		/// Both sync-time members give null, so display code must handle a missing last sync time.
		/// </summary>
		public DateTime? GetLastSyncTimeUtc() {
			return null;
		}

		public DateTime? LastSyncTime { get {return null; } }

		/// <summary>
		/// The sync and image methods return null rather than an empty list, so code that merges or
		/// counts errors must guard against null.
		/// </summary>
		public async Task<List<ChangeProcessingError>> RunOfflineSync() {
			return null;
		}

		private async Task<bool> ConfirmDiscardFailedUpdates(List<ChangeProcessingError> preErrors, List<ChangeProcessingError> postErrors) {
			return false;
		}

		private async Task<List<ChangeProcessingError>> SyncForeignTableAsync<T>(string tableName) where T : TrackChangeProperties, new() {
			return null;
		}

		private async Task<List<ChangeProcessingError>> SyncDeletesForTableAsync<T>(string tableName) where T : TrackChangeProperties, new() {
			return null;
		}

		private async Task<List<ChangeProcessingError>> SyncStationsAsync() {
			return null;
		}

		private async Task<List<ChangeProcessingError>> SyncRecordsAsync() {
			return null;
		}

		private async Task<List<ChangeProcessingError>> SyncWithGenerationalIdRemapSafeAsync<TSource>(IList<TSource> list) where TSource : TrackChangeProperties, new() {
			return null;
		}

		/// <summary>
		/// The two optional delegates default to null and are never invoked here, so passing them
		/// has no effect.
		/// </summary>
		private async Task<List<ChangeProcessingError>> SyncWithGenerationalIdRemapCoreAsync<TSource, TOriginal>(Func<TSource, int> getIdAll, Func<TOriginal, int?> getOrigIdForThis, Action<TOriginal, int> setOrigIdForThis, string identityHint, Action<IDictionary<int, int>> remapOriginMorePostPass = null, Func<Task> originRefreshOverride = null) where TSource : TrackChangeProperties, new() where TOriginal : TrackChangeProperties, new() {
					return null;
		}

		private async Task<List<ChangeProcessingError>> SyncStationHistoryAsync(string tableName) {
			return null;
		}

		private async Task RefreshStationHistoryAsync(string tableName) {
			return;
		}

		private async Task<List<ChangeProcessingError>> SyncChangeHistoryAsync(string tableName) {
			return null;
		}

		private async Task RefreshChangeHistoryAsync(string tableName) {
			return;
		}

		public async Task<List<ChangeProcessingError>> SyncLevelPlanFilesAsync() {
			return null;
		}

		public async Task<List<ChangeProcessingError>> SyncStationImagesAsync() {
			return null;
		}

		private async Task<List<ChangeProcessingError>> DownloadImagesById(List<StationDataModel> stationsToUpdate, StationImageManifest manifest) {
			return null;
		}

		private async Task<List<ChangeProcessingError>> DownloadImagesListAsync(List<StationDataModel> stationsToUpdate, StationImageManifest manifest) {
			return null;
		}

		private IEnumerable<ChangeProcessingError> VerifyImagesOnDisk(IEnumerable<StationDataModel> stations, StationImageManifest manifest) {
			return null;
		}

		private IEnumerable<ChangeProcessingError> DeleteOrphanedImages(List<StationDataModel> stations) {
			return null;
		}

		private async Task<List<ChangeProcessingError>> PruneOrphanManifestEntriesAsync(StationImageManifest manifest) {
			return null;
		}

		public async Task<List<ChangeProcessingError>> GoOfflineMode() {
			return null;
		}

		public async Task<List<ChangeProcessingError>> GoOnlineMode() {
			return null;
		}



		/// <summary>
		/// Both counts come back as zero from the default tuple.
		/// </summary>
		public (int pendingAdded, int pendingUpdated) GetSyncRequiredCounts() {
			return default;
		}

		/// <summary>
		/// Completes at once without processing items or prompting, whatever confirmPrompt holds.
		/// </summary>
		public async Task ProcessChangesAsync<T>
		(
			IList<T> items,
			bool confirmPrompt = false
		) where T : class, ITracksStateChange {
			return;
		}

		private async Task<List<ChangeProcessingError>> ProcessChangesRawAsync<T>(IList<T> items) where T : class, ITracksStateChange {
			return null;
		}

		/// <summary>
		/// The add, modify and delete entry points all return null and ignore forceApi, so no item
		/// is sent to the web service or the local database.
		/// </summary>
		public async Task<List<ChangeProcessingError>> ProcessModifiedItems<T>
		(
			IEnumerable<T> modifiedItems,
			bool forceApi = false
		) where T : class, ITracksStateChange {
			return null;
		}

		private List<ChangeProcessingError> HandleOfflineModifications<TTableAdapter>(IEnumerable<TTableAdapter> modifiedItems) where TTableAdapter : class, ITracksStateChange {
			return null;
		}

		private async Task<List<ChangeProcessingError>> HandleOnlineModifications<TTableAdapter>(IEnumerable<TTableAdapter> modifiedItems) where TTableAdapter : class, ITracksStateChange {
			return null;
		}

		public async Task<List<ChangeProcessingError>> ProcessAddedItems<T>
		(
			IEnumerable<T> addedItems,
			bool forceApi = false
		) where T : class, ITracksStateChange {
			return null;
		}

		private List<ChangeProcessingError> HandleOfflineNewItems<TTableAdapter>(IEnumerable<TTableAdapter> addedItems) where TTableAdapter : class, ITracksStateChange {
			return null;
		}

		private async Task<List<ChangeProcessingError>> HandleOnlineNewItems<TTableAdapter>(IEnumerable<TTableAdapter> addedItems) where TTableAdapter : class, ITracksStateChange {
			return null;
		}

		public async Task<List<ChangeProcessingError>> ProcessDeletedItems<T>
		(
			IEnumerable<T> deletedItems,
			bool forceApi = false
		) where T : class, ITracksStateChange {
			return null;
		}

		private List<ChangeProcessingError> HandleOfflineDeletedItems<TTableAdapter>(IEnumerable<TTableAdapter> deletedItems) where TTableAdapter : class, ITracksStateChange {
			return null;
		}

		private async Task<List<ChangeProcessingError>> HandleOnlineDeleteItems<TTableAdapter>(IEnumerable<TTableAdapter> deletedItems) where TTableAdapter : class, ITracksStateChange {
			return null;
		}

		/// <summary>
		/// Recovery completes without changing the record or station for any id.
		/// </summary>
		public async Task RecoverRecordAsync(long id) {
			return;
		}

		public async Task RecoverStationAsync(int id) {
			return;
		}

		private async Task LoadSchemaVersionAndMigrateAsync() {
			return;
		}
	}
}
