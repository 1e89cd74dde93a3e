using System;
using System.Windows.Forms;
using SQLite;

namespace BralaNex.Model;

/// <summary>
/// Represents data model for individual mine levels
/// </summary>
[Serializable]
[Table("Levels")]
public class LevelDataModel : TrackChangeProperties
{
  /// <summary>
  /// Gets or sets the unique identifier of the level.
  /// </summary>
  [PrimaryKey, GridHidden]
  public Guid Id { get; set; }

  /// <summary>
  /// Gets the unique identifier of the level.
  /// </summary>
  public override string IdString => Id.ToString();

  /// <summary>
  /// Gets or sets the name of the level.
  /// </summary>
  public string Name { get; set; }

  /// <summary>
  /// Gets or sets the upper elevation of the level.
  /// </summary>
  [GridCentre, GridColumnWidth(80)]
  public float UpperElevation { get; set; }

  /// <summary>
  /// Gets or sets the lower elevation of the level.
  /// </summary>
  [GridCentre, GridColumnWidth(80)]
  public float LowerElevation { get; set; }

  /// <summary>
  /// Gets or sets the number of level plans for this level.
  /// </summary>
  [GridHidden]
  public int LevelPlanCount { get; set; } = 0;

  /// <inheritdoc />
  public override string ToString() => $"{Id}: {Name}";

  /// <inheritdoc />
  public override void SetIdIfNeeded()
  {
    // Level keys are Guids with no AutoIncrement, so a new level needs this call before it is
    // inserted. An existing non-empty Id is kept so the same row is still matched on later syncs.
    if(Id == Guid.Empty)
      Id = Guid.NewGuid();
  }

  /// <inheritdoc />
  public override void UpdateFromJSON(string jsonString)
  {
    Newtonsoft.Json.JsonConvert.PopulateObject(jsonString, this);
    base.UpdateFromJSON(jsonString);
  }
}
