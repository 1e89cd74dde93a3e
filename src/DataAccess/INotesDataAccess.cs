using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading.Tasks;
using ChasmCommon;
using BralaNex.Model;

namespace BralaNex.DataAccess
{
	/// <summary>
	/// One entry point for all data access, answering from the server or the local database
	/// according to OnlineMode.
	/// </summary>
	public partial interface INotesDataAccess
	{
		bool OnlineMode { get; }

		LicenseReturnDTO NoteLicense { get; }

		/// <summary>
		/// Switching modes returns the errors raised while handling pending changes, which can be
		/// passed to ShowErrorsToUser.
		/// </summary>
		Task<List<ChangeProcessingError>> GoOfflineMode();

		Task<List<ChangeProcessingError>> GoOnlineMode();

		void ShowErrorsToUser(List<ChangeProcessingError> errors);

		/// <summary>
		/// T must derive from TrackChangeProperties and have a parameterless constructor so a row
		/// can be created before it is filled.
		/// </summary>
		Task<T> GetRow<T>(string itemId) where T : TrackChangeProperties, new();

		List<TypeVentsimSensor> MappedVentsimNoteDataCache { get; }

		/// <summary>
		/// Items must track their own New, Modified and Deleted state, because that state decides
		/// what is sent or stored.
		/// </summary>
		Task ProcessChangesAsync<T>(IList<T> items, bool confirmPrompt = false) where T : class, ITracksStateChange;

		/// <summary>
		/// forceApi defaults to false and returns per-item errors instead of throwing on the first
		/// failure.
		/// </summary>
		Task<List<ChangeProcessingError>> ProcessAddedItems<T>(IEnumerable<T> addedItems, bool forceApi = false) where T : class, ITracksStateChange;

		/// <summary>
		/// Every lookup getter below takes a forceRefresh flag that defaults to false.
		/// </summary>
		Task<List<GroupDataModel>> GetAllGroups(bool forceRefresh = false);

		Task<List<ManagerDataModel>> GetAllManagers(bool forceRefresh = false);

		Task<List<MineDataModel>> GetAllMines(bool forceRefresh = false);

		Task<List<ActivitiesDataModel>> GetAllActivities(bool forceRefresh = false);

		Task<List<LevelDataModel>> GetAllLevels(bool forceRefresh = false);

		Task<List<ReasonDataModel>> GetAllReasons(bool forceRefresh = false);

		Task<List<SiteStatusDataModel>> GetAllSiteStatuses(bool forceRefresh = false);

		Task<List<UserDataModel>> GetAllUsers(bool forceRefresh = false);

		Task<List<StationDataModel>> GetAllStations(bool forceRefresh = false);

		Task<StationDataModel> GetStation(int stationId);

		Task<List<StationDataModel>> GetAllStationsWithRecordCount();

		Task<List<RecordTypeDataModel>> GetAllRecordTypes(bool forceRefresh = false);

		Task<List<RecordTypeWithUnitDataModel>> GetAllRecordTypesWithUnits(bool forceRefresh = false);

		Task<List<UnitDataModel>> GetAllUnits(bool forceRefresh = false);

		/// <summary>
		/// Unlike the other lookup getters, this flag has no default, so every caller must pass it.
		/// </summary>
		Task<List<RespiratoryProtectionDataModel>> GetAllRespiratoryProtections(bool forceRefresh);

		Task<DataTable> GetHistoryReport(HistoryReportFilterParams filters);

		Task<List<RecordDataModel>> GetRecordDuplicateCheckData(DuplicateCheckParameters filters);

		/// <summary>
		/// Both deleted-item queries look back 90 days unless the caller passes another span.
		/// </summary>
		Task<List<RecordDataModel>> GetDeletedRecords(int deletedDaysBack = 90);

		Task<List<StationDataModel>> GetDeletedStations(int deletedDaysBack = 90);

		Task RecoverRecordAsync(long id);

		Task RecoverStationAsync(int id);

		Task<List<ModelMappingDataSourceDTO>> GetModelMappingData(ModelMappingDataFilterParams filters);

		Task<List<RecordTypeAndStationReportDTO>> GetRecordTypeAndStationReport(TypeAndStationFilterParams filters);

		Task<List<LevelPlanDataModel>> GetLevelPlanDataForLevel(Guid levelId, DateTime? annotationsDate);

		/// <summary>
		/// The shapes stored for a level plan in a workspace, or null when it has none.
		/// </summary>
		Task<LevelPolygonDataModel> GetLevelPolygonsByIdAsync(Guid levelPlanId, Guid workspaceId);

		/// <summary>
		/// Stores a plan's shapes, in its plan's workspace: a new record, or the stored one with the
		/// same id replaced.
		/// </summary>
		Task PostLevelPolygonAsync(LevelPolygonDataModel levelPolygon);

		Task<List<AnnotationsDataModel>> GetAnnotations(AnnotationsFilterParams filters);

		/// <summary>
		/// A plan PDF is found by level id and plan id together, with its file name and plan date.
		/// </summary>
		Task<byte[]> GetLevelPlanPdf(Guid levelId, Guid levelPlanId, string pdfFileName, DateTime planDate);

		/// <summary>
		/// imageDate is nullable, unlike planDate for the PDF, so a call may omit the date.
		/// </summary>
		Task<Image> GetStationImage(int stationId, string imageFileName, DateTime? imageDate);

		Task<LicenseReturnDTO> LicenseStatusApi();

		Task<LicenseReturnDTO> LicenseRefreshApi();

		Task<LicenseReturnDTO> LicenseActivateApi(LicenseActivationDTO activationInfo);

		Task<LicenseReturnDTO> LicenseReleaseApi();

		Task<bool> AdminPasswordReset(AdminPasswordResetDto request);

		Task<bool> UserRequestPasswordResetEmail(PasswordResetRequestDto request);

		Task<bool> UserSelfPasswordChange(SelfPasswordChangeDto request);

		Task<bool> UserRegistration(RegisterRequestDto request);

		Task<bool> UserLogout();

		Task GetRecordsToSyncFromApi(List<RecordDataModel> items);

		Task UploadMineModelAsync(int mineId, string modelJson);

		Task DeleteMineModelFile(int mineId);

		/// <summary>
		/// actionRequiresLicense defaults to false, so callers must ask for the license check
		/// explicitly.
		/// </summary>
		Task<bool> ExitBeforeProcessing(bool actionRequiresLicense = false);

		void PromptForActivation();

		Task<bool> LoginAsync(string email, string password);

		/// <summary>
		/// Loads the ConfigSettings last used.  
		/// </summary>
		void LoadSettings();

		/// <summary>
		/// Runs the task to check the network connection and load the site data from the
		/// correct location based on the results of the test
		/// </summary>
		Task Initialize();

		/// <summary>
		/// The id of the currently logged in user
		/// </summary>
		Guid UserId { get; }

		/// <summary>
		/// A flag to determine user is logged in or not
		/// </summary>
		bool IsLoggedIn { get; }

		/// <summary>
		/// The name of the currently logged in user
		/// </summary>
		string UserName { get; }

		/// <summary>
		/// The email of the currently logged in user
		/// </summary>
		string UserEmail { get; }

		/// <summary>
		/// Indicates whether the current user is an administrator.
		/// </summary>
		bool UserIsAdmin { get; }

		/// <summary>
		/// Indicates whether the current user is a manager.
		/// </summary>
		bool UserIsManager { get; }

		/// <summary>
		/// Indicates whether the current user is a vent officer.
		/// </summary>
		bool UserIsVentOfficer { get; }

		/// <summary>
		/// Indicates whether the current user is a shift supervisor.
		/// </summary>
		bool UserIsShiftSupervisor { get; }

		/// <summary>
		/// Indicates whether the current user is a viewer.
		/// </summary>
		bool UserIsViewer { get; }

		/// <summary>
		/// Gets a value indicating whether there is any offline data available to work
		/// with.
		/// </summary>
		bool HasOfflineData { get; }

		/// <summary>
		/// Gets the last sync time.
		/// </summary>
		/// <value>
		/// The last sync time.
		/// </value>
		DateTime? LastSyncTime { get; }

		void SetOfflineMode();

		void SetUrl(string baseUrl);

		(int recordCount, int stationCount) GetSyncRequiredCounts();

		/// <summary>
		/// Both the keys and the values are strings, and the dictionary is read-only to callers.
		/// </summary>
		IReadOnlyDictionary<string, string> SupportedImageFormats { get; }

		/// <summary>
		/// Returns the updated station together with the image bytes, so the caller can refresh
		/// both from one call.
		/// </summary>
		Task<(StationDataModel updatedStation, byte[] imageBytes)> UpdateStationImageApi(int stationId, DateTime imageDate, byte[] imageBytes, string fileName);

		/// <summary>
		/// Returns the user's answer, and callers should only switch to online mode when it is
		/// true.
		/// </summary>
		bool UserConfirmSwapToOnline();
	}
}
