/*
 * Defines three SQLite-mapped models (stations, reasons and activities) that derive from
 * TrackChangeProperties and are keyed by an auto-incremented int Id, whose text form is IdString.
 * Each one overrides UpdateFromJSON to lay a JSON response over the existing instance before the
 * base class handles the same string. The grid attributes shape how columns are shown, and Ignore
 * keeps in-memory members out of the tables. The station can also turn itself into a JSON request
 * body. The reason loads and saves its record-type links through a given local connection, or
 * through the server helper when no connection is passed.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using BralaNex.DataAccess;
using System.Net.Http;
using SQLite;
using Newtonsoft.Json;
using System.Text;
using NLog;

namespace BralaNex.Model
{
	[Serializable]
	[Table("Stations")]
	public class StationDataModel : TrackChangeProperties, ICustomHttpContent
	{
		[PrimaryKey, GridHidden, AutoIncrement]
		public int Id { get; set; }

		/// <summary>
		/// The string key is the Id, which is the service's id once the station has been synced, so
		/// the same station matches across devices.
		/// </summary>
		public override string IdString => Id.ToString();

		[Required(ErrorMessage = "Station Name is required")]
		public string StationName { get; set; }

		[Required(ErrorMessage = "Mine is required")]
		[DisplayName("Mine")]
		public int MineId { get; set; }

		[Required(ErrorMessage = "Group is required")]
		[DisplayName("Group")]
		public Guid GroupId { get; set; }

		[Required(ErrorMessage = "Level is required")]
		[DisplayName("Level")]
		public Guid LevelId { get; set; }

		[DisplayName("RecordedBy"), Required(ErrorMessage = "Recorded By is required")]
		public Guid RecordedById { get; set; }
		public string Description { get; set; }

		/// <summary>
		/// Area is nullable so Required can catch a missing value; a plain double would default to
		/// 0 and always pass.
		/// </summary>
		[Required(ErrorMessage = "Area cannot be null")]
		public double? Area { get; set; }

		[Required(ErrorMessage = "Area Unit is required")]
		public string AreaUnit { get; set; }

		public double? X { get; set; }
		public double? Y { get; set; }
		public double? Z { get; set; }

		[GridHidden]
		public double? P_X { get; set; }

		[GridHidden]
		public double? P_Y { get; set; }

		[GridHidden]
		public double? P_Z { get; set; }

		[GridHidden]
		public int? VerticalDirection { get; set; }

		[GridHidden]
		public int? HorizontalBearing { get; set; }
		[GridHidden]
		public string Drive { get; set; }

		[GridHidden]
		public string Stope { get; set; }

		[GridHidden]
		public string Grid { get; set; }

		[GridHidden]
		public string Finance { get; set; }

		[GridHidden]
		public string VentType { get; set; }

		[GridCentre]
		[GridColumnWidth(80)]
		public bool Temporary { get; set; }

		[GridCentre]
		[GridColumnWidth(80)]
		public bool Archived { get; set; }

		[GridHidden]
		public bool UpdatingImage { get; set; }

		/// <summary>
		/// Ignore keeps the image bytes out of the Stations table, so only ImageUrl and
		/// ImageUpdatedAt are stored in a row.
		/// </summary>
		[GridHidden]
		[Ignore]
		public byte[] StationImage { get; set; }
		[GridHidden]
		public string ImageUrl { get; set; }

		[GridHidden]
		public DateTime? ImageUpdatedAt { get; set; }

		[GridColumnWidth(60)]
		public int? AirwayUnique { get; set; }

		/// <summary>
		/// Not a column; it exists only in memory.
		/// </summary>
		[Ignore, GridHidden]
		public int RecordCount { get; set; }

		public override string ToString()
		{
			// For example, Id 5 named North gives "StationDataModel 5 North".
			return this.GetType().Name + " " + Id + " " + StationName;
		}

		/// <summary>
		/// Fills the station from a service response.
		/// </summary>
		public override void UpdateFromJSON(string jsonString)
		{
			// PopulateObject only overwrites properties present in the JSON, so other fields keep
			// their values. The base call runs afterwards and sees the filled object.
			JsonConvert.PopulateObject(jsonString, this);
			base.UpdateFromJSON(jsonString);
		}

		public HttpContent ToHttpContent()
		{
			JsonSerializerSettings jss = new JsonSerializerSettings();
			// Populate lacks the Ignore flag, so properties holding defaults, such as null
			// coordinates or false Archived, are still written to the body.
			jss.DefaultValueHandling = DefaultValueHandling.Populate;
			var serializedObject = JsonConvert.SerializeObject(this, jss);
			// The body is sent as UTF-8 text with the application/json media type.
			return new StringContent(serializedObject, Encoding.UTF8, "application/json");
		}
	}

	[Serializable]
	[Table("Reasons")]
	public class ReasonDataModel : TrackChangeProperties
	{
		[GridHidden, AutoIncrement, PrimaryKey]
		public int Id { get; set; }

		public override string IdString => Id.ToString();

		public string Name { get; set; }

		[GridColumnWidth(80), GridCentre]
		public bool ManagerCanAdd { get; set; }

		[GridCentre, GridColumnWidth(80)]
		public bool VentOfficerCanAdd { get; set; }
		[GridColumnWidth(80), GridCentre]
		public bool ShiftSupervisorCanAdd { get; set; }
		[GridColumnWidth(80), GridCentre]
		public bool IsActive { get; set; }

		/// <summary>
		/// Not stored in the Reasons table; it is filled by LoadOfflineChildRows and written back
		/// by SaveOfflineChildRows.
		/// </summary>
		[Ignore]
		public BindingList<ReasonsRecordTypeDataModel> RecordTypes { get; set; }

		public override string ToString()
		{
			return this.GetType().Name + " " + Id + " " + Name;
		}

		/// <summary>
		/// Loads the record types linked to the reason, from the local db when given, otherwise from
		/// the server.
		/// </summary>
		public override void LoadOfflineChildRows(SQLiteConnection db = null)
		{
			// Both branches use the same filter: links for this reason's Id that are not flagged
			// IsDeleted, wrapped in a BindingList for grid binding.
			int id = Id;
			RecordTypes = new BindingList<ReasonsRecordTypeDataModel>(db is null
				? ServerDatabaseHelper.GetRows<ReasonsRecordTypeDataModel>(x => x.ReasonId == id && !x.IsDeleted)
				: LocalDatabaseHelper.GetRows<ReasonsRecordTypeDataModel>(db, x => x.ReasonId == id && !x.IsDeleted));
		}

		/// <summary>
		/// Writes the links marked Added, Modified or Deleted, like the record's measurements.
		/// </summary>
		public override void SaveOfflineChildRows(SQLiteConnection db = null)
		{
			// A null list means the links were never loaded, so nothing is written.
			if (RecordTypes is null)
				return;
			// Links still marked Active are unchanged and are skipped.
			foreach (var link in RecordTypes.Where(x => x.CollectionState != ObjectState.Active))
			{
				// Each link is stamped with the current Id before it is written, so new links
				// point at this reason even if its Id was assigned after they were added.
				link.ReasonId = Id;
				if (link.CollectionState == ObjectState.Added)
				{
					if (db is object) LocalDatabaseHelper.Insert(link, db); else ServerDatabaseHelper.Insert(link);
				}
				else if (link.CollectionState == ObjectState.Modified)
				{
					if (db is object) LocalDatabaseHelper.Update(link, db); else ServerDatabaseHelper.Update(link);
				}
				else if (db is object) LocalDatabaseHelper.Delete(link, db);
				else ServerDatabaseHelper.Delete(link);
			}
		}


		public override void UpdateFromJSON(string jsonString)
		{
			JsonConvert.PopulateObject(jsonString, this);
			base.UpdateFromJSON(jsonString);
		}
	}

	[Serializable]
	[Table("Activities")]
	public class ActivitiesDataModel : TrackChangeProperties
	{
		[PrimaryKey, GridHidden, AutoIncrement]
		public int Id { get; set; }

		public override string IdString => Id.ToString();

		/// <summary>
		/// Activities have only a name and an active flag beyond the shared base behaviour.
		/// </summary>
		public string Name { get; set; }
		[GridCentre, GridColumnWidth(70)]
		public bool IsActive { get; set; }
		public override string ToString()
		{
			return this.GetType().Name + " " + Id + " " + Name;
		}

		public override void UpdateFromJSON(string jsonString)
		{
			JsonConvert.PopulateObject(jsonString, this);
			base.UpdateFromJSON(jsonString);
		}

	}
}
