/*
 * SQLite-mapped row of the Records table for one recording, holding two child collections in
 * memory and moving them to and from storage. The db argument chooses the store: a null connection
 * sends every load and save through ServerDatabaseHelper, and a non-null one sends them through
 * LocalDatabaseHelper on that connection. Loading replaces both child lists. Saving walks only
 * children marked Added, Modified or Deleted, stamping each with this record's current Id first.
 * JSON updates overwrite matching properties in place.
 */
using System;
using System.ComponentModel;
using System.Linq;
using SQLite;
using System.IdentityModel.Tokens.Jwt;
using Newtonsoft.Json;
using System.Security.Policy;
using System.Data.SqlClient;
using BralaNex.DataAccess;

namespace BralaNex.Model
{
  /// <summary>
  /// This is the main part of the database its a record so called Record and it will contain the details of what was recorded, reason, and when the measurement was taken.
  /// </summary>
  [Table("Records")]

  [Serializable]
  public class RecordDataModel : TrackChangeProperties
  {
    /// <summary>
    /// Marked AutoIncrement for SQLite; a new instance holds 0 until it is set, and children saved
    /// before then get RecordId 0.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public long Id { get; set; }

    public override string IdString => Id.ToString();

    public int StationId { get; set; }

    public Guid RecordedById { get; set; }

    public DateTime? RecordDate { get; set; }

    public int? ReasonId { get; set; }

    public string Activity { get; set; }

    public string SiteStatus { get; set; }

    public string RespiratoryProtection { get; set; }

    public int PersonnelPresent { get; set; }

    public string Comments { get; set; }

    public int? MeasurementMethodId { get; set; }

    /// <summary>
    /// Ignore keeps these lists out of the Records columns; they are filled only by
    /// LoadOfflineChildRows and written by SaveOfflineChildRows.
    /// </summary>
    [Ignore]
    public BindingList<SelectedRecordTypeDataModel> SelectedRecordTypes { get; set; }

    [Ignore]
    public BindingList<VelocityMeasurementDataModel> VelocityMeasurements { get; set; }

    public bool IsActive { get; set; } = true;

    public override string ToString()
    {
      // RecordDate is nullable, so an undated record prints as "the  record", with two spaces.
      return $"the {RecordDate} record";
    }

    public override void LoadOfflineChildRows(SQLiteConnection db = null)
    {
      // An exception from either query is logged and swallowed. If the second query fails,
      // SelectedRecordTypes is already refreshed while VelocityMeasurements keeps its old list.
      try
      {
        SelectedRecordTypes = new BindingList<SelectedRecordTypeDataModel>(db is null ? ServerDatabaseHelper.GetActiveRecordTypes(this) : LocalDatabaseHelper.GetActiveRecordTypes(this, db));
         VelocityMeasurements = new BindingList<VelocityMeasurementDataModel>(db is null ? ServerDatabaseHelper.GetVelocityMeasurements(this): LocalDatabaseHelper.GetVelocityMeasurements(this, db));
      }
      catch (Exception e) { Utilities.LogException(e); }
    }

    public override void SaveOfflineChildRows(SQLiteConnection db = null)
    {
      {
        // A null list is skipped, and children in any state other than the three listed are not
        // written at all.
        if (SelectedRecordTypes is object)
          foreach (var srt in SelectedRecordTypes.Where(x => x.CollectionState == ObjectState.Added || x.CollectionState == ObjectState.Deleted || x.CollectionState == ObjectState.Modified))
          {
            // Links the child to this record before the write, so an inserted child refers to the
            // parent's Id as it is now.
            srt.RecordId = Id;

            if (db is object)
            {
              // The final else handles Deleted, the only state left after the filter.
              if (srt.CollectionState == ObjectState.Added)
                LocalDatabaseHelper.Insert(srt, db);
              else if
                  (srt.CollectionState == ObjectState.Modified)
                LocalDatabaseHelper.Update(srt, db);
              else LocalDatabaseHelper.Delete(srt, db);

            }
            else
            {
              if (srt.CollectionState == ObjectState.Added)
                ServerDatabaseHelper.Insert(srt);
              else if
                  (srt.CollectionState == ObjectState.Modified)
                ServerDatabaseHelper.Update(srt);
              else
                ServerDatabaseHelper.Delete(srt);

            }
          }
        // Same pass for velocity measurements, run after the record types with identical local or
        // server routing.
        if (VelocityMeasurements is object)
          foreach (var measurement in VelocityMeasurements.Where(x => x.CollectionState == ObjectState.Added || x.CollectionState == ObjectState.Deleted || x.CollectionState == ObjectState.Modified))
          {
            measurement.RecordId = Id;
            if (db is object)
            {
              if (measurement.CollectionState == ObjectState.Added)
                LocalDatabaseHelper.Insert(measurement, db);
              else if
                  (measurement.CollectionState == ObjectState.Modified)
                LocalDatabaseHelper.Update(measurement, db);
              else LocalDatabaseHelper.Delete(measurement, db);

            }
            else
            {
              if (measurement.CollectionState == ObjectState.Added)
                ServerDatabaseHelper.Insert(measurement);
              else if
                  (measurement.CollectionState == ObjectState.Modified)
                ServerDatabaseHelper.Update(measurement);
              else
                ServerDatabaseHelper.Delete(measurement);

            }
          }
      }
    }

    public override void UpdateFromJSON(string jsonString)
    {
      // PopulateObject sets only the properties present in the JSON on this instance and leaves
      // the rest unchanged. Unlike SelectedRecordTypeDataModel, it does not call the base
      // UpdateFromJSON.
      JsonConvert.PopulateObject(jsonString, this);
    }
  }
}
