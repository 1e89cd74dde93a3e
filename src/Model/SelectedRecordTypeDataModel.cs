/*
 * SQLite-mapped child row of the SelectedRecordTypes table holding one value and its unit for a
 * record type under a parent record, with grid attributes that hide the keys and size the visible
 * columns.
 */
using System;
using SQLite;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Windows.Forms;

namespace BralaNex.Model
{
  /// <summary>
  /// This holds each measurement for each type that was taken
  /// </summary>
  [Table("SelectedRecordTypes")]
  [Serializable]
  public class SelectedRecordTypeDataModel : TrackChangeProperties
  {
    public override string IdString => Id.ToString();

    [AutoIncrement, PrimaryKey]
    [GridHidden]
    public long Id { get; set; }

    [GridHidden]
    public long RecordId { get; set; }

    public int RecordTypeId { get; set; }

    /// <summary>
    /// Value is the only visible property not marked ReadOnly, unlike Unit and MetricValue, so a
    /// grid that honours ReadOnly lets users edit just this one.
    /// </summary>
    [GridCentre]
    [GridColumnWidth(70)]
    public double? Value { get; set; }

    [ReadOnly(true)]

    [GridColumnWidth(70)]
    public string Unit { get; set; }

    [ReadOnly(true)]
    [GridHidden]
    public double? MetricValue { get; set; }

    [GridHidden]
    public bool IsActive { get; set; } = true;

   
    public override string ToString()
    {
      // Formats with the current culture: 2.5 with unit "mm" gives "2.5 mm" or "2,5 mm". A null
      // Value gives the placeholder whatever Unit holds.
      if (Value is object)
        return Value.ToString() + " " + Unit;
      else
        return "(empty measurement)";
    }

    public override void UpdateFromJSON(string jsonString)
    {
      // Fills this object's own properties first, then passes the same JSON to the base class.
      JsonConvert.PopulateObject(jsonString, this);
      base.UpdateFromJSON(jsonString);
    }

  }
}
