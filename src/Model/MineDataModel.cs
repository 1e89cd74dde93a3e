using System;
using System.ComponentModel;
using SQLite;

namespace BralaNex.Model;

/// <summary>
/// Represents active mine site data stored in the offline sqlite database
/// This date is also reflected in the remote API data servers.
/// </summary>
[Serializable]
[Table("Mines")]
public class MineDataModel : TrackChangeProperties
{
  /// <summary>
  /// Gets or sets the unique identifier for the mine site.
  /// </summary>
  [PrimaryKey, AutoIncrement, GridHidden]
  public int Id { get; set; } = 0;

  /// <summary>
  /// Gets the unique identifier for the mine site.
  /// </summary>
  public override string IdString => Id.ToString();

  /// <summary>
  /// Gets or sets the name of the mine.
  /// </summary>
  public string Name { get; set; }

  /// <summary>
  /// Gets or sets a value indicating whether the mine site is selectable by users.
  /// </summary>
  [GridCentre, GridColumnWidth(70)]
  public bool IsActive { get; set; } = false;

  /// <summary>
  /// Gets or sets a value indicating whether the Vent model file is available on the server.
  /// </summary>
  [ReadOnly(true), GridCentre]
  public bool ModelFileAvailable { get; set; } = false;

  /// <inheritdoc />
  public override string ToString() => $"{Id}: {Name}";

  /// <inheritdoc />
  public override void UpdateFromJSON(string jsonString)
  {
    // The fields are filled from the JSON before the base call resets tracking.
    Newtonsoft.Json.JsonConvert.PopulateObject(jsonString, this);
    base.UpdateFromJSON(jsonString);
  }
}
