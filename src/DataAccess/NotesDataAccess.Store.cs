/*
 * Keeps a local SQLite copy of the notes data and answers reads from it, refreshing each table
 * from the API first when OnlineMode is on. The connection opens lazily through Db, and every
 * access in this file holds _dbLock. Lookup lists are also kept in _lookupCache after their first
 * read. The report methods all start from LoadReportDataAsync, which refreshes records and their
 * measurements, gathers the lookups into dictionaries, and then joins them in memory into a
 * DataTable or DTO lists. GetModelMappingData also replaces MappedVentsimNoteDataCache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ChasmCommon;
using NLog;
using SQLite;
using BralaNex.Model;
using BralaNex.Utility;

namespace BralaNex.DataAccess
{
	/// <summary>
	/// The local SQLite store and the reads that answer from it; online, the tables are first
	/// refreshed from the API, so what was read online stays in the local file for offline use.
	/// </summary>
	public partial class NotesDataAccess
	{
		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The version of the local schema; a file with a lower version has its tables updated.
		/// </summary>
		private const int SchemaVersion = 1;

		/// <summary>
		/// Fixed at construction; Db only reads it when it opens the file for the first time.
		/// </summary>
		private readonly string _databasePath;
		/// <summary>
		/// Guards both the lazy open in Db and every query run through it. C# lock is re-entrant on
		/// the same thread, so reading Db inside lock(_dbLock) does not deadlock.
		/// </summary>
		private readonly object _dbLock = new object();
		/// <summary>
		/// Stays null until the first read of Db, and is never reset in this file.
		/// </summary>
		private SQLiteConnection _db;
		/// <summary>
		/// The same instance is handed to ApiCalls, so the user properties below and the API
		/// session both read this one object.
		/// </summary>
		private readonly CurrentUser _currentUser = new CurrentUser();
		private readonly ApiCalls _api;
		/// <summary>
		/// Maps a model type to the List&lt;T&gt; of that type, which GetLookupAsync casts back.
		/// Callers get a new list each time, but it holds the same row objects as the kept list, so
		/// editing a returned row also changes the cached one.
		/// </summary>
		private readonly System.Collections.Concurrent.ConcurrentDictionary<Type, IList> _lookupCache = new System.Collections.Concurrent.ConcurrentDictionary<Type, IList>();

		/// <summary>
		/// Every model stored in the local file, in the order a sync sends them: rows that others
		/// refer to come first.
		/// </summary>
		private static readonly Type[] StoredTypes =
		{
			typeof(MineDataModel), typeof(SiteStatusDataModel), typeof(ActivitiesDataModel), typeof(UnitDataModel),
			typeof(RecordTypeDataModel), typeof(RecordTypeWithUnitDataModel), typeof(RespiratoryProtectionDataModel),
			typeof(ReasonDataModel), typeof(ReasonsRecordTypeDataModel), typeof(MeasurementMethodDataModel),
			typeof(InstrumentDataModel), typeof(InstrumentCorrectionDataModel), typeof(UserDataModel), typeof(ManagerDataModel),
			typeof(GroupDataModel), typeof(LevelDataModel), typeof(LevelPlanDataModel), typeof(LevelPolygonDataModel), typeof(AnnotationsDataModel),
			typeof(StationDataModel), typeof(RecordDataModel), typeof(SelectedRecordTypeDataModel), typeof(VelocityMeasurementDataModel),
		};

		/// <summary>
		/// The integer keys that other tables refer to: when a sync replaces an id made offline by the
		/// server's, these columns follow.
		/// </summary>
		private static readonly Dictionary<Type, (Type table, string column)[]> References = new Dictionary<Type, (Type, string)[]>
		{
			// Keyed by the table being referred to; each entry lists the referring table and its
			// column. For example, a RecordDataModel id is followed by
			// SelectedRecordTypeDataModel.RecordId and VelocityMeasurementDataModel.RecordId.
			// Types without an entry list no referring integer columns.
			[typeof(MineDataModel)] = new[] { (typeof(StationDataModel), nameof(StationDataModel.MineId)) },
			[typeof(UnitDataModel)] = new[] { (typeof(RecordTypeDataModel), nameof(RecordTypeDataModel.UnitId)) },
			[typeof(RecordTypeDataModel)] = new[] { (typeof(ReasonsRecordTypeDataModel), nameof(ReasonsRecordTypeDataModel.RecordTypeId)), (typeof(SelectedRecordTypeDataModel), nameof(SelectedRecordTypeDataModel.RecordTypeId)) },
			[typeof(ReasonDataModel)] = new[] { (typeof(ReasonsRecordTypeDataModel), nameof(ReasonsRecordTypeDataModel.ReasonId)), (typeof(RecordDataModel), nameof(RecordDataModel.ReasonId)) },
			[typeof(MeasurementMethodDataModel)] = new[] { (typeof(InstrumentDataModel), nameof(InstrumentDataModel.MeasurementMethodId)), (typeof(RecordDataModel), nameof(RecordDataModel.MeasurementMethodId)) },
			[typeof(InstrumentDataModel)] = new[] { (typeof(InstrumentCorrectionDataModel), nameof(InstrumentCorrectionDataModel.InstrumentId)) },
			[typeof(StationDataModel)] = new[] { (typeof(RecordDataModel), nameof(RecordDataModel.StationId)) },
			[typeof(RecordDataModel)] = new[] { (typeof(SelectedRecordTypeDataModel), nameof(SelectedRecordTypeDataModel.RecordId)), (typeof(VelocityMeasurementDataModel), nameof(VelocityMeasurementDataModel.RecordId)) },
		};

		/// <summary>
		/// Works on the local file in the user's application-data folder, or on the file given.
		/// </summary>
		public NotesDataAccess(string databasePath = null)
		{
			// A null argument selects the default file name under AppConfig.ConfigDirectory.
			_databasePath = databasePath ?? Path.Combine(AppConfig.ConfigDirectory, "BralaNex.db");
			_api = new ApiCalls(_currentUser);
			// The helper is given this instance's ApiCalls through a static member, so the server
			// reads below go through the same user session.
			ServerDatabaseHelper.Api = _api;
		}

		/// <summary>
		/// The local database, opened and brought to the current schema on first use.
		/// </summary>
		private SQLiteConnection Db
		{
			get
			{
				lock (_dbLock)
				{
					if (_db == null)
					{
						// GetFullPath makes a bare file name resolve against the current
						// directory, so GetDirectoryName is not empty. CreateDirectory does
						// nothing if the folder already exists.
						Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_databasePath)));
						_db = new SQLiteConnection(_databasePath);
						// SQLite reports user_version as 0 for a file that never set it, so a new
						// file is always checked against SchemaVersion.
						CheckForSchemaUpdates(_db, _db.ExecuteScalar<int>("PRAGMA user_version"));
					}
					return _db;
				}
			}
		}

		public LicenseReturnDTO NoteLicense { get; private set; }

		/// <summary>
		/// Starts empty, and each call to GetModelMappingData replaces it.
		/// </summary>
		public List<TypeVentsimSensor> MappedVentsimNoteDataCache { get; private set; } = new List<TypeVentsimSensor>();

		#region Current user

		public Guid UserId => _currentUser.UserId;

		/// <summary>
		/// Offline, the local user flag is enough; online, the API session must also report that it
		/// is logged in.
		/// </summary>
		public bool IsLoggedIn => _currentUser.LoggedIn && (!OnlineMode || _api.IsLoggedIn());

		public string UserName => _currentUser.UserName;

		public string UserEmail => _currentUser.UserEmail;

		public bool UserIsAdmin => _currentUser.IsAdmin;

		public bool UserIsManager => _currentUser.IsManager;

		public bool UserIsVentOfficer => _currentUser.IsVentOfficer;

		public bool UserIsShiftSupervisor => _currentUser.IsShiftSupervisor;

		public bool UserIsViewer => _currentUser.IsViewer;

		#endregion

		#region Local rows

		/// <summary>
		/// Reads a table from the local file, each row with its child rows and its tracking reset.
		/// </summary>
		private List<T> LocalRows<T>() where T : TrackChangeProperties, new()
		{
			lock (_dbLock)
			{
				var rows = Db.Table<T>().ToList();
				foreach (var row in rows)
				{
					// Child rows are loaded inside the same lock as the table read, so both come
					// from one state of the file.
					row.LoadOfflineChildRows(Db);
					// Tracking begins only after the child rows are attached, so it starts from
					// the row as read.
					row.StartTrackingPerFieldChanges();
				}
				return rows;
			}
		}

		/// <summary>
		/// Online, replaces the local copy of a table by the server's rows (read here unless given);
		/// local changes that are not sent yet are kept.
		/// </summary>
		private async Task RefreshTableAsync(Type type, List<TrackChangeProperties> serverRows = null)
		{
			// The server rows are fetched before the lock is taken, because the network wait
			// cannot happen inside lock. A caller that already holds the rows passes them in to
			// skip this fetch.
			serverRows ??= (await ServerDatabaseHelper.GetJsonRowsAsync(type)).Select(r => ServerDatabaseHelper.FromJson(type, r)).ToList();
			var mapping = Db.GetMapping(type);
			lock (_dbLock)
			{
				// Collects the keys of rows flagged RequiresSync or OfflineEntry, which are the
				// local changes not yet sent.
				var pending = Db.Query(mapping, $"SELECT * FROM \"{mapping.TableName}\" WHERE RequiresSync = 1 OR OfflineEntry = 1")
					.Select(ServerDatabaseHelper.KeyOf).ToList();
				// The delete and the inserts commit together, so a failure partway through leaves
				// the previous table in place.
				Db.RunInTransaction(() =>
				{
					// Only unflagged rows are deleted, so a row that has gone from the server
					// disappears locally unless it still has pending changes.
					Db.Execute($"DELETE FROM \"{mapping.TableName}\" WHERE RequiresSync = 0 AND OfflineEntry = 0");
					// A server row whose key matches a pending local row is skipped, so the unsent
					// local version wins. For example, if local key 5 has RequiresSync = 1 and the
					// server sends keys 5 and 6, only 6 is written and local 5 stays.
					foreach (var row in serverRows.Where(r => !pending.Contains(ServerDatabaseHelper.KeyOf(r))))
						Db.InsertOrReplace(row, type);
				});
			}
		}

		/// <summary>
		/// Refreshes the tables from the API when online; offline the local file answers as it is.
		/// </summary>
		private async Task RefreshWhenOnlineAsync(params Type[] types)
		{
			// Offline this does nothing, and callers then read the local file as it stands.
			if (!OnlineMode)
				return;
			// Tables are refreshed one after another, in the order given.
			foreach (var type in types)
				await RefreshTableAsync(type);
		}

		/// <summary>
		/// A lookup list, kept after the first read; forceRefresh reads it again.
		/// </summary>
		private async Task<List<T>> GetLookupAsync<T>(bool forceRefresh, params Type[] childTypes) where T : TrackChangeProperties, new()
		{
			// The child types are refreshed only on a cache miss or a forced read, never when the
			// cached list is returned.
			if (!forceRefresh && _lookupCache.TryGetValue(typeof(T), out var kept))
				return new List<T>((List<T>)kept);

			// The main table is refreshed first, then the child tables named in childTypes.
			await RefreshWhenOnlineAsync(new[] { typeof(T) }.Concat(childTypes).ToArray());
			// Deleted rows are dropped before caching, so the cached list never holds them.
			var rows = LocalRows<T>().Where(r => !r.IsDeleted).ToList();
			_lookupCache[typeof(T)] = rows;
			return new List<T>(rows);
		}

		public Task<List<GroupDataModel>> GetAllGroups(bool forceRefresh = false) => GetLookupAsync<GroupDataModel>(forceRefresh);

		/// <summary>
		/// The managers are the users who hold the manager role.
		/// </summary>
		public async Task<List<ManagerDataModel>> GetAllManagers(bool forceRefresh = false)
		{
			// Goes through the users cache, so forceRefresh = false can answer without reading the
			// file.
			var users = await GetAllUsers(forceRefresh);
			return users.Where(u => u.Manager).Select(u =>
			{
				var manager = new ManagerDataModel();
				// Each manager user is round-tripped through JSON, so only the fields whose JSON
				// names match carry over. Stored ManagerDataModel rows are not read here.
				manager.UpdateFromJSON(ServerDatabaseHelper.ToJson(u));
				return manager;
			}).ToList();
		}

		public Task<List<MineDataModel>> GetAllMines(bool forceRefresh = false) => GetLookupAsync<MineDataModel>(forceRefresh);

		public Task<List<ActivitiesDataModel>> GetAllActivities(bool forceRefresh = false) => GetLookupAsync<ActivitiesDataModel>(forceRefresh);

		public Task<List<LevelDataModel>> GetAllLevels(bool forceRefresh = false) => GetLookupAsync<LevelDataModel>(forceRefresh);

		public Task<List<ReasonDataModel>> GetAllReasons(bool forceRefresh = false) => GetLookupAsync<ReasonDataModel>(forceRefresh, typeof(ReasonsRecordTypeDataModel));

		public Task<List<SiteStatusDataModel>> GetAllSiteStatuses(bool forceRefresh = false) => GetLookupAsync<SiteStatusDataModel>(forceRefresh);

		public Task<List<UserDataModel>> GetAllUsers(bool forceRefresh = false) => GetLookupAsync<UserDataModel>(forceRefresh);

		public Task<List<StationDataModel>> GetAllStations(bool forceRefresh = false) => GetLookupAsync<StationDataModel>(forceRefresh);

		public Task<List<RecordTypeDataModel>> GetAllRecordTypes(bool forceRefresh = false) => GetLookupAsync<RecordTypeDataModel>(forceRefresh);

		/// <summary>
		/// The stored record types with units, and each record type not among them with the unit its
		/// UnitId names (its custom unit when it uses one), so the record types kept by the module
		/// are all listed.
		/// </summary>
		public async Task<List<RecordTypeWithUnitDataModel>> GetAllRecordTypesWithUnits(bool forceRefresh = false)
		{
			var withUnits = await GetLookupAsync<RecordTypeWithUnitDataModel>(forceRefresh);
			// ToDictionary throws an ArgumentException if two units share an Id.
			var units = (await GetAllUnits(forceRefresh)).ToDictionary(u => u.Id);
			// Record types whose Id already appears in the stored with-units list are skipped. The
			// All check runs once per record type.
			foreach (var type in (await GetAllRecordTypes(forceRefresh)).Where(t => withUnits.All(w => w.Id != t.Id)))
			{
				// If no unit matches, unit stays null: Unit becomes null, the addition 0 and the
				// multiplication 1.
				units.TryGetValue(type.UnitId, out var unit);
				// A null UseCustomUnit counts as false.
				bool custom = type.UseCustomUnit == true;
				// Example: with a custom unit whose CustomToMetricMultiplication is 2.5 and
				// addition 0, the row gets 2.5 and 0. A non-custom type always gets the identity
				// pair 0 and 1.
				withUnits.Add(new RecordTypeWithUnitDataModel
				{
					Id = type.Id, ShortName = type.ShortName, Name = type.Name, MinRange = type.MinRange, MaxRange = type.MaxRange,
					Favourite = type.Favourite, History = type.History,
					Unit = custom ? unit?.CustomUnit : unit?.MetricDefault,
					UnitAddition = custom ? unit?.CustomToMetricAddition ?? 0 : 0,
					UnitMultiplication = custom ? unit?.CustomToMetricMultiplication ?? 1 : 1,
				});
			}
			// withUnits is the copy returned by GetLookupAsync, so adding rows here leaves the
			// cached list untouched.
			return withUnits;
		}

		public Task<List<UnitDataModel>> GetAllUnits(bool forceRefresh = false) => GetLookupAsync<UnitDataModel>(forceRefresh);

		public Task<List<RespiratoryProtectionDataModel>> GetAllRespiratoryProtections(bool forceRefresh) => GetLookupAsync<RespiratoryProtectionDataModel>(forceRefresh);

		/// <summary>
		/// Forces a refresh on every call, so each lookup of a single station rereads the whole
		/// station table.
		/// </summary>
		public async Task<StationDataModel> GetStation(int stationId) =>
			(await GetAllStations(true)).FirstOrDefault(s => s.Id == stationId);

		public async Task<List<StationDataModel>> GetAllStationsWithRecordCount()
		{
			// The stations are already refreshed and filtered of deleted rows before the records
			// are refreshed and counted.
			var stations = await GetAllStations(true);
			await RefreshWhenOnlineAsync(typeof(RecordDataModel));
			Dictionary<int, int> counts;
			lock (_dbLock)
				counts = Db.Table<RecordDataModel>().Where(r => !r.IsDeleted).ToList()
					.GroupBy(r => r.StationId).ToDictionary(g => g.Key, g => g.Count());
			// Stations that have no non-deleted records get a count of 0.
			stations.ForEach(s => s.RecordCount = counts.TryGetValue(s.Id, out int count) ? count : 0);
			return stations;
		}

		public async Task<T> GetRow<T>(string itemId) where T : TrackChangeProperties, new()
		{
			// The string key is converted to the key property's type; for example, "42" becomes 42
			// for an int key. This runs before the mode check, so an itemId that does not convert
			// throws in both modes.
			object key = TypeDescriptor.GetConverter(ServerDatabaseHelper.KeyProperty(typeof(T)).PropertyType).ConvertFromInvariantString(itemId);
			if (OnlineMode)
			{
				// Online, the server row is also written to the local file, so a later offline
				// read finds it.
				var row = await ServerDatabaseHelper.GetRowAsync<T>(itemId);
				lock (_dbLock)
					Db.InsertOrReplace(row, typeof(T));
				row.LoadOfflineChildRows(null);
				row.StartTrackingPerFieldChanges();
				return row;
			}

			lock (_dbLock)
			{
				// Find returns null when the key is absent; the null-conditional calls then leave
				// the null result as it is.
				var local = (T)Db.Find(key, Db.GetMapping(typeof(T)));
				local?.LoadOfflineChildRows(Db);
				local?.StartTrackingPerFieldChanges();
				return local;
			}
		}

		#endregion

		#region Reports

		/// <summary>
		/// Reads what the reports join: records with their measurements, stations and lookups.
		/// </summary>
		private async Task<ReportData> LoadReportDataAsync()
		{
			// Records and measurements are always refreshed here. Stations are forced, and the
			// other lookups are forced only when online, so offline they may come from the cache.
			await RefreshWhenOnlineAsync(typeof(RecordDataModel), typeof(SelectedRecordTypeDataModel));
			// Each ToDictionary throws if two rows share an id.
			var data = new ReportData
			{
				Stations = (await GetAllStations(true)).ToDictionary(s => s.Id),
				Mines = (await GetAllMines(OnlineMode)).ToDictionary(m => m.Id),
				Groups = (await GetAllGroups(OnlineMode)).ToDictionary(g => g.Id),
				Levels = (await GetAllLevels(OnlineMode)).ToDictionary(l => l.Id),
				Reasons = (await GetAllReasons(OnlineMode)).ToDictionary(r => r.Id),
				Users = (await GetAllUsers(OnlineMode)).ToDictionary(u => u.Id),
				RecordTypes = (await GetAllRecordTypes(OnlineMode)).ToDictionary(t => t.Id),
			};
			lock (_dbLock)
			{
				// Records whose station is not among the non-deleted stations are dropped, so
				// every later data.Stations[r.StationId] lookup finds its station.
				data.Records = Db.Table<RecordDataModel>().Where(r => !r.IsDeleted).ToList()
					.Where(r => data.Stations.ContainsKey(r.StationId)).ToList();
				// Only active, non-deleted measurements are kept. An ILookup returns an empty
				// sequence for a record with none.
				data.Values = Db.Table<SelectedRecordTypeDataModel>().Where(v => !v.IsDeleted && v.IsActive).ToList()
					.ToLookup(v => v.RecordId);
			}
			return data;
		}

		private class ReportData
		{
			public Dictionary<int, StationDataModel> Stations;
			public Dictionary<int, MineDataModel> Mines;
			public Dictionary<Guid, GroupDataModel> Groups;
			public Dictionary<Guid, LevelDataModel> Levels;
			public Dictionary<int, ReasonDataModel> Reasons;
			public Dictionary<Guid, UserDataModel> Users;
			public Dictionary<int, RecordTypeDataModel> RecordTypes;
			public List<RecordDataModel> Records;
			public ILookup<long, SelectedRecordTypeDataModel> Values;

			/// <summary>
			/// Returns null for a null key or an id missing from the dictionary, rather than
			/// throwing.
			/// </summary>
			public string Name<TKey, TValue>(Dictionary<TKey, TValue> lookup, TKey? key, Func<TValue, string> name) where TKey : struct =>
				key.HasValue && lookup.TryGetValue(key.Value, out var value) ? name(value) : null;
		}

		/// <summary>
		/// One row per measurement of each record that passes the filters (a record without
		/// measurements gives one row); the optional columns are left out when switched off.
		/// </summary>
		public async Task<DataTable> GetHistoryReport(HistoryReportFilterParams filters)
		{
			var data = await LoadReportDataAsync();
			var table = new DataTable("History");
			// Nullable property types are unwrapped, because DataColumn does not accept
			// Nullable<T> as a column type.
			foreach (var column in typeof(HistoryBaseRow).GetProperties())
				table.Columns.Add(column.Name, Nullable.GetUnderlyingType(column.PropertyType) ?? column.PropertyType);
			var optional = new (bool include, string column)[]
			{
				(filters.IncludeSiteStatus, nameof(HistoryBaseRow.Status)), (filters.IncludeReasonReading, nameof(HistoryBaseRow.Reason)),
				(filters.IncludeMineName, nameof(HistoryBaseRow.Mine)), (filters.IncludeLevelName, nameof(HistoryBaseRow.Level)),
				(filters.IncludeGroupName, nameof(HistoryBaseRow.Group)),
			};
			// The switched-off optional columns are removed; their values are still computed below
			// and then skipped.
			foreach (var (include, column) in optional.Where(o => !o.include))
				table.Columns.Remove(column);

			// A null or empty filter applies no condition, and the string filters compare without
			// regard to case. A null RecordDate fails a lifted >= or <= comparison, so undated
			// records drop out once either date bound is set.
			var records = data.Records.Where(r =>
			{
				var station = data.Stations[r.StationId];
				return (filters.StationId == null || r.StationId == filters.StationId)
					&& (filters.StartDate == null || r.RecordDate >= filters.StartDate)
					&& (filters.EndDate == null || r.RecordDate <= filters.EndDate)
					&& (filters.MineId == null || station.MineId == filters.MineId)
					&& (filters.GroupId == null || station.GroupId == filters.GroupId)
					&& (filters.LevelId == null || station.LevelId == filters.LevelId)
					&& (string.IsNullOrEmpty(filters.Stope) || string.Equals(station.Stope, filters.Stope, StringComparison.OrdinalIgnoreCase))
					&& (filters.ReasonId == null || r.ReasonId == filters.ReasonId)
					&& (string.IsNullOrEmpty(filters.SiteStatus) || string.Equals(r.SiteStatus, filters.SiteStatus, StringComparison.OrdinalIgnoreCase))
					&& (filters.RecordedBy == null || r.RecordedById == filters.RecordedBy);
			}).OrderByDescending(r => r.RecordDate);

			foreach (var record in records)
			{
				var station = data.Stations[record.StationId];
				// DefaultIfEmpty yields a single null for a record without measurements, so that
				// record still gives one row with empty type and value.
				var values = data.Values[record.Id].DefaultIfEmpty();
				foreach (var value in values)
				{
					var cells = new Dictionary<string, object>
					{
						[nameof(HistoryBaseRow.RecordID)] = record.Id,
						[nameof(HistoryBaseRow.Station)] = station.StationName,
						[nameof(HistoryBaseRow.DateTime)] = (object)record.RecordDate ?? DBNull.Value,
						[nameof(HistoryBaseRow.RecordedBy)] = data.Name(data.Users, record.RecordedById, u => u.Name),
						[nameof(HistoryBaseRow.Status)] = record.SiteStatus,
						[nameof(HistoryBaseRow.Reason)] = data.Name(data.Reasons, record.ReasonId, x => x.Name),
						[nameof(HistoryBaseRow.Mine)] = data.Name(data.Mines, station.MineId, m => m.Name),
						[nameof(HistoryBaseRow.Level)] = data.Name(data.Levels, station.LevelId, l => l.Name),
						[nameof(HistoryBaseRow.Group)] = data.Name(data.Groups, station.GroupId, g => g.Name),
						[nameof(HistoryBaseRow.Activity)] = record.Activity,
						[nameof(HistoryBaseRow.Comments)] = record.Comments,
						[nameof(HistoryBaseRow.TypeName)] = value == null ? null : data.Name(data.RecordTypes, value.RecordTypeId, t => t.Name),
						[nameof(HistoryBaseRow.Value)] = (object)value?.Value ?? DBNull.Value,
					};
					var row = table.NewRow();
					// Only columns still in the table are filled, and null cells are stored as
					// DBNull.
					foreach (DataColumn column in table.Columns)
						row[column] = cells[column.ColumnName] ?? DBNull.Value;
					table.Rows.Add(row);
				}
			}
			return table;
		}

		public async Task<List<RecordTypeAndStationReportDTO>> GetRecordTypeAndStationReport(TypeAndStationFilterParams filters)
		{
			var data = await LoadReportDataAsync();
			// Unlike the history report, a record without measurements gives no row here. Rows are
			// sorted oldest first.
			return (from record in data.Records
					where (filters.StationId == null || record.StationId == filters.StationId)
						&& (filters.StartDate == null || record.RecordDate >= filters.StartDate)
						&& (filters.EndDate == null || record.RecordDate <= filters.EndDate)
						&& (filters.ReasonId == null || record.ReasonId == filters.ReasonId)
						&& (filters.RecordedBy == null || record.RecordedById == filters.RecordedBy)
					from value in data.Values[record.Id]
					where filters.RecordTypeId == null || value.RecordTypeId == filters.RecordTypeId
					let type = data.RecordTypes.TryGetValue(value.RecordTypeId, out var t) ? t : null
					orderby record.RecordDate
					select new RecordTypeAndStationReportDTO
					{
						// A record type missing from the lookup leaves both names null. A null
						// Value becomes 0, and MetricValue falls back to Value and then to 0.
						SelectedRecordTypesId = value.Id,
						RecordID = record.Id,
						StationId = record.StationId,
						StationName = data.Stations[record.StationId].StationName,
						RecordDate = record.RecordDate,
						RecordTypeShortName = type?.ShortName,
						RecordTypeFullName = type?.Name,
						Value = value.Value ?? 0,
						Unit = value.Unit,
						MetricValue = value.MetricValue ?? value.Value ?? 0,
						ReasonId = record.ReasonId,
						ReasonForReading = data.Name(data.Reasons, record.ReasonId, x => x.Name),
						Activity = record.Activity,
						SiteStatus = record.SiteStatus,
					}).ToList();
		}

		/// <summary>
		/// The readings of the stations that pass the filters, one row per measurement; they are
		/// also kept as sensor readings in MappedVentsimNoteDataCache for the model mapping.
		/// </summary>
		public async Task<List<ModelMappingDataSourceDTO>> GetModelMappingData(ModelMappingDataFilterParams filters)
		{
			var data = await LoadReportDataAsync();
			// A null RecordTypeIds keeps all measurements, while an empty list keeps none. Rows
			// are sorted by station, then by date.
			var result = (from record in data.Records
						  let station = data.Stations[record.StationId]
						  where (filters.FromDate == null || record.RecordDate >= filters.FromDate)
							  && (filters.ToDate == null || record.RecordDate <= filters.ToDate)
							  && (filters.StationId == null || record.StationId == filters.StationId)
							  && (filters.ReasonForReading == null || record.ReasonId == filters.ReasonForReading)
							  && (filters.RecordedBy == null || record.RecordedById == filters.RecordedBy)
							  && (filters.Mine == null || station.MineId == filters.Mine)
							  && (filters.Level == null || station.LevelId == filters.Level)
						  from value in data.Values[record.Id]
						  where filters.RecordTypeIds == null || filters.RecordTypeIds.Contains(value.RecordTypeId)
						  orderby record.StationId, record.RecordDate
						  select new ModelMappingDataSourceDTO
						  {
							  StationId = station.Id,
							  StationName = station.StationName,
							  AirwayUnique = station.AirwayUnique,
							  StationVerticalDirection = station.VerticalDirection,
							  StationHorizontalDirection = station.HorizontalBearing,
							  X = station.X,
							  Y = station.Y,
							  Z = station.Z,
							  RecordId = record.Id,
							  RecordTypeId = value.RecordTypeId,
							  RecordTypeName = data.Name(data.RecordTypes, value.RecordTypeId, t => t.Name),
							  RecordDate = record.RecordDate,
							  RecordComment = record.Comments,
							  RecordValue = value.Value,
							  RecordUnit = value.Unit,
							  MetricValue = value.MetricValue ?? value.Value,
							  ReasonId = record.ReasonId,
							  ReasonName = data.Name(data.Reasons, record.ReasonId, x => x.Name),
						  }).ToList();

			// Replaced on every call. A null MetricValue becomes 0 and a null AirwayUnique becomes
			// 0; the value is narrowed to float.
			MappedVentsimNoteDataCache = result.Select(r => new TypeVentsimSensor
			{
				SensorID = r.StationId,
				RecordType = r.RecordTypeId,
				Value = (float)(r.MetricValue ?? 0),
				DateTimeValue = r.RecordDate,
				MeasureTime = r.RecordDate,
				AirwayID = r.AirwayUnique ?? 0,
				X = r.X,
				Y = r.Y,
				Z = r.Z,
			}).ToList();
			return result;
		}

		/// <summary>
		/// The records inside the date range, with their measurements, to check a new record against.
		/// </summary>
		public async Task<List<RecordDataModel>> GetRecordDuplicateCheckData(DuplicateCheckParameters filters)
		{
			// Refreshes records together with both measurement tables, so the child rows loaded by
			// LocalRows are current.
			await RefreshWhenOnlineAsync(typeof(RecordDataModel), typeof(SelectedRecordTypeDataModel), typeof(VelocityMeasurementDataModel));
			return LocalRows<RecordDataModel>().Where(r => !r.IsDeleted
				&& (filters.StartDate == null || r.RecordDate >= filters.StartDate)
				&& (filters.EndDate == null || r.RecordDate <= filters.EndDate)).ToList();
		}

		public async Task<List<RecordDataModel>> GetDeletedRecords(int deletedDaysBack = 90)
		{
			await RefreshWhenOnlineAsync(typeof(RecordDataModel), typeof(SelectedRecordTypeDataModel), typeof(VelocityMeasurementDataModel));
			// With the default of 90, this keeps deleted rows whose UpdatedAt falls within the
			// last 90 days before the current UTC time.
			var since = DateTime.UtcNow.AddDays(-deletedDaysBack);
			return LocalRows<RecordDataModel>().Where(r => r.IsDeleted && r.UpdatedAt >= since).ToList();
		}

		public async Task<List<StationDataModel>> GetDeletedStations(int deletedDaysBack = 90)
		{
			await RefreshWhenOnlineAsync(typeof(StationDataModel));
			var since = DateTime.UtcNow.AddDays(-deletedDaysBack);
			return LocalRows<StationDataModel>().Where(s => s.IsDeleted && s.UpdatedAt >= since).ToList();
		}

		public async Task<List<LevelPlanDataModel>> GetLevelPlanDataForLevel(Guid levelId, DateTime? annotationsDate)
		{
			// Level plans are refreshed through RefreshLevelPlansAsync rather than the generic
			// table refresh. The rows are then read locally, newest Date first.
			if (OnlineMode)
				await RefreshLevelPlansAsync();
			return LocalRows<LevelPlanDataModel>().Where(p => p.LevelId == levelId && !p.IsDeleted)
				.OrderByDescending(p => p.Date).ToList();
		}

		public async Task<LevelPolygonDataModel> GetLevelPolygonsByIdAsync(Guid levelPlanId, Guid workspaceId)
		{
			await RefreshWhenOnlineAsync(typeof(LevelPolygonDataModel));
			// Returns null when no non-deleted polygon matches both the plan and the workspace.
			return LocalRows<LevelPolygonDataModel>().FirstOrDefault(p => p.LevelPlanId == levelPlanId && p.WorkspaceId == workspaceId && !p.IsDeleted);
		}

		/// <summary>
		/// Failures are thrown, with the first error's message.
		/// </summary>
		public async Task PostLevelPolygonAsync(LevelPolygonDataModel levelPolygon)
		{
			lock (_dbLock)
			{
				// Whether the polygon is new is decided by whether its Id is already in the local
				// file.
				levelPolygon.IsNew = Db.Find<LevelPolygonDataModel>(levelPolygon.Id) == null;
				// An empty WorkspaceId is taken from the local level plan, and stays empty if that
				// plan is not found.
				if (levelPolygon.WorkspaceId == Guid.Empty)
					levelPolygon.WorkspaceId = Db.Find<LevelPlanDataModel>(levelPolygon.LevelPlanId)?.WorkspaceId ?? Guid.Empty;
			}
			levelPolygon.IsModified = true;
			// Only the first error's message is thrown; the others are not reported.
			var errors = await ProcessChangesRawAsync(new[] { levelPolygon });
			if (errors.Count > 0)
				throw new InvalidOperationException(errors[0].UserMessage);
		}

		public async Task<List<AnnotationsDataModel>> GetAnnotations(AnnotationsFilterParams filters)
		{
			await RefreshWhenOnlineAsync(typeof(AnnotationsDataModel));
			// Null filters apply no condition. Annotations are returned oldest first.
			return LocalRows<AnnotationsDataModel>().Where(a => !a.IsDeleted
				&& (filters.PlanId == null || a.PlanId == filters.PlanId)
				&& (filters.StartDate == null || a.Date >= filters.StartDate)
				&& (filters.EndDate == null || a.Date <= filters.EndDate)).OrderBy(a => a.Date).ToList();
		}

		#endregion
	}
}
