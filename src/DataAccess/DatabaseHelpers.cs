using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using SQLite;
using BralaNex.Model;

namespace BralaNex.DataAccess
{
	/// <summary>
	/// Reads and writes model rows in the local SQLite database.
	/// </summary>
	public static class LocalDatabaseHelper
	{
		public static List<T> GetRows<T>(SQLiteConnection db, Expression<Func<T, bool>> where) where T : TrackChangeProperties, new()
		{
			var rows = db.Table<T>().Where(where).ToList();
			rows.ForEach(r => r.StartTrackingPerFieldChanges());
			return rows;
		}

		public static List<SelectedRecordTypeDataModel> GetActiveRecordTypes(RecordDataModel record, SQLiteConnection db)
		{
			long id = record.Id;
			return GetRows<SelectedRecordTypeDataModel>(db, x => x.RecordId == id && !x.IsDeleted && x.IsActive);
		}

		public static List<VelocityMeasurementDataModel> GetVelocityMeasurements(RecordDataModel record, SQLiteConnection db)
		{
			long id = record.Id;
			return GetRows<VelocityMeasurementDataModel>(db, x => x.RecordId == id && !x.IsDeleted);
		}

		/// <summary>
		/// Stores a new row; a row without an id gets one first (see AssignLocalId).
		/// </summary>
		public static void Insert(TrackChangeProperties item, SQLiteConnection db)
		{
			AssignLocalId(item, db);
			item.CreatedAt ??= DateTime.UtcNow;
			item.UpdatedAt ??= item.CreatedAt;
			db.InsertOrReplace(item, item.GetType());
		}

		public static void Update(TrackChangeProperties item, SQLiteConnection db)
		{
			item.UpdatedAt = DateTime.UtcNow;
			db.InsertOrReplace(item, item.GetType());
		}

		/// <summary>
		/// Deletes softly: the row stays with IsDeleted set, so it can be recovered.
		/// </summary>
		public static void Delete(TrackChangeProperties item, SQLiteConnection db)
		{
			if (IsUnset(ServerDatabaseHelper.KeyOf(item)))
				return;
			item.IsDeleted = true;
			item.UpdatedAt = DateTime.UtcNow;
			db.InsertOrReplace(item, item.GetType());
		}

		/// <summary>
		/// Guid keys get a new Guid; integer keys made here get the next negative number, so they
		/// never meet an id given by the server and are replaced by it when synced.
		/// </summary>
		public static void AssignLocalId(TrackChangeProperties item, SQLiteConnection db)
		{
			var key = ServerDatabaseHelper.KeyProperty(item.GetType());
			if (key.PropertyType == typeof(Guid))
				item.SetIdIfNeeded();
			else if (IsUnset(key.GetValue(item)))
			{
				long lowest = db.ExecuteScalar<long>($"SELECT IFNULL(MIN(Id), 0) FROM \"{ServerDatabaseHelper.TableName(item.GetType())}\"");
				key.SetValue(item, Convert.ChangeType(Math.Min(lowest, 0) - 1, key.PropertyType));
			}
		}

		public static bool IsUnset(object id) =>
			id == null || id.Equals(Guid.Empty) || (!(id is Guid) && Convert.ToInt64(id) == 0);
	}

	/// <summary>
	/// Reads and writes model rows through the web API's table endpoints.
	/// </summary>
	public static class ServerDatabaseHelper
	{
		/// <summary>
		/// The signed-in API client that the data access uses.
		/// </summary>
		internal static ApiCalls Api { get; set; }

		private static readonly JsonSerializerSettings ApiJson = new JsonSerializerSettings { ContractResolver = new StoredColumnsResolver() };

		public static string TableName(Type type) => type.GetCustomAttribute<TableAttribute>()?.Name ?? type.Name;

		public static PropertyInfo KeyProperty(Type type) => type.GetProperty("Id");

		public static object KeyOf(object item) => KeyProperty(item.GetType()).GetValue(item);

		/// <summary>
		/// The row as the API stores it: its stored columns, without child lists or computed values.
		/// </summary>
		public static string ToJson(object item) => JsonConvert.SerializeObject(item, ApiJson);

		/// <summary>
		/// Fills a new model from one row the API answered, flagged as in step with the server.
		/// </summary>
		public static T FromJson<T>(JObject row) where T : TrackChangeProperties, new() => (T)FromJson(typeof(T), row);

		public static TrackChangeProperties FromJson(Type type, JObject row)
		{
			var item = (TrackChangeProperties)Activator.CreateInstance(type);
			item.UpdateFromJSON(row.ToString(Formatting.None));
			item.IsDeleted = string.Equals(row.GetValue("IsDeleted", StringComparison.OrdinalIgnoreCase)?.ToString(), "true", StringComparison.OrdinalIgnoreCase);
			item.UpdatedAt = (DateTime?)row.GetValue("UpdatedAt", StringComparison.OrdinalIgnoreCase) ?? item.UpdatedAt;
			item.CreatedAt = (DateTime?)row.GetValue("CreatedAt", StringComparison.OrdinalIgnoreCase) ?? item.CreatedAt;
			item.RequiresSync = false;
			item.OfflineEntry = false;
			item.StartTrackingPerFieldChanges();
			return item;
		}

		/// <summary>
		/// Sends a request and answers the JSON of a successful response; a failure throws with the
		/// server's message.
		/// </summary>
		public static async Task<JToken> SendAsync(HttpMethod method, string endpoint, HttpContent content = null)
		{
			if (Api == null)
				throw new InvalidOperationException("No connection to the server.");
			using var response = await Api.SendRequestAsync(method, endpoint, content).ConfigureAwait(false);
			string body = response.Content == null ? "" : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			if (!response.IsSuccessStatusCode)
				throw new HttpRequestException($"{(int)response.StatusCode} {response.ReasonPhrase}: {body}");
			return string.IsNullOrWhiteSpace(body) ? null : JToken.Parse(body);
		}

		public static async Task<byte[]> GetBytesAsync(string endpoint)
		{
			using var response = await Api.SendRequestAsync(HttpMethod.Get, endpoint).ConfigureAwait(false);
			return response.IsSuccessStatusCode ? await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false) : null;
		}

		public static async Task<List<JObject>> GetJsonRowsAsync(Type type) =>
			(await SendAsync(HttpMethod.Get, $"/api/v1/tables/{TableName(type)}").ConfigureAwait(false)).Children<JObject>().ToList();

		public static async Task<List<T>> GetRowsAsync<T>() where T : TrackChangeProperties, new() =>
			(await GetJsonRowsAsync(typeof(T)).ConfigureAwait(false)).Select(FromJson<T>).ToList();

		public static async Task<T> GetRowAsync<T>(string id) where T : TrackChangeProperties, new() =>
			FromJson<T>((JObject)await SendAsync(HttpMethod.Get, $"/api/v1/tables/{TableName(typeof(T))}/{id}").ConfigureAwait(false));

		/// <summary>
		/// Adds the row on the server and takes the id, dates and flags the server gave it.
		/// </summary>
		public static async Task InsertAsync(TrackChangeProperties item)
		{
			var key = KeyProperty(item.GetType());
			if (key.PropertyType == typeof(Guid))
				item.SetIdIfNeeded();
			else if (Convert.ToInt64(key.GetValue(item)) < 0)
				key.SetValue(item, Convert.ChangeType(0, key.PropertyType));
			var row = (JObject)await SendAsync(HttpMethod.Post, $"/api/v1/tables/{TableName(item.GetType())}", JsonContent(item)).ConfigureAwait(false);
			key.SetValue(item, row["Id"].ToObject(key.PropertyType));
			TakeServerState(item, row);
		}

		public static async Task UpdateAsync(TrackChangeProperties item) =>
			TakeServerState(item, (JObject)await SendAsync(HttpMethod.Put, $"/api/v1/tables/{TableName(item.GetType())}/{KeyOf(item)}", JsonContent(item)).ConfigureAwait(false));

		public static async Task DeleteAsync(TrackChangeProperties item)
		{
			TakeServerState(item, (JObject)await SendAsync(HttpMethod.Delete, $"/api/v1/tables/{TableName(item.GetType())}/{KeyOf(item)}").ConfigureAwait(false));
			item.IsDeleted = true;
		}

		private static void TakeServerState(TrackChangeProperties item, JObject row)
		{
			item.UpdatedAt = (DateTime?)row?["UpdatedAt"] ?? DateTime.UtcNow;
			item.CreatedAt = (DateTime?)row?["CreatedAt"] ?? item.CreatedAt;
			item.RequiresSync = false;
			item.OfflineEntry = false;
		}

		private static HttpContent JsonContent(object item) => new StringContent(ToJson(item), Encoding.UTF8, "application/json");

		/// <summary>
		/// Runs an API call for the models' synchronous child-row calls, off the calling thread.
		/// </summary>
		private static T Run<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();

		private static void Run(Func<Task> call) => Task.Run(call).GetAwaiter().GetResult();

		public static List<T> GetRows<T>(Func<T, bool> where) where T : TrackChangeProperties, new() =>
			Run(() => GetRowsAsync<T>()).Where(where).ToList();

		public static List<SelectedRecordTypeDataModel> GetActiveRecordTypes(RecordDataModel record) =>
			GetRows<SelectedRecordTypeDataModel>(x => x.RecordId == record.Id && !x.IsDeleted && x.IsActive);

		public static List<VelocityMeasurementDataModel> GetVelocityMeasurements(RecordDataModel record) =>
			GetRows<VelocityMeasurementDataModel>(x => x.RecordId == record.Id && !x.IsDeleted);

		public static void Insert(TrackChangeProperties item) => Run(() => InsertAsync(item));

		public static void Update(TrackChangeProperties item) => Run(() => UpdateAsync(item));

		public static void Delete(TrackChangeProperties item) => Run(() => DeleteAsync(item));

		/// <summary>
		/// Serializes the stored columns only: writable properties that SQLite does not ignore.
		/// </summary>
		private class StoredColumnsResolver : DefaultContractResolver
		{
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				var property = base.CreateProperty(member, memberSerialization);
				property.ShouldSerialize = _ => member is PropertyInfo info && info.CanWrite && info.GetSetMethod() != null
					&& info.GetCustomAttribute<IgnoreAttribute>() == null;
				return property;
			}
		}
	}
}
