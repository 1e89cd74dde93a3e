using System;
using System.Windows.Forms;
using SQLite;

namespace BralaNex.Model;

/// <summary>
/// Represents the group data model
/// </summary>
[Serializable]
[Table("Groups")]
public class GroupDataModel : TrackChangeProperties
{
  /// <summary>
  /// Gets or sets the unique identifier of the group.
  /// </summary>
  [PrimaryKey, GridHidden]
  public Guid Id { get; set; }

  /// <inheritdoc />
  public override string IdString => Id.ToString();

  /// <summary>
  /// Gets or sets the manager id for this group.
  /// </summary>
  public Guid ManagerId { get; set; }

  /// <summary>
  /// Gets or sets the name of the group.
  /// </summary>
  public string Name { get; set; }

  /// <summary>
  /// Gets or sets a descriptive summary of the group.
  /// </summary>
  public string Description { get; set; }

  /// <summary>
  /// Gets or sets a value indicating whether the group is active and available for use.
  /// </summary>
  [GridCentre, GridColumnWidth(70)]
  public bool IsActive { get; set; } = true;

  /// <inheritdoc />
  public override string ToString() => $"{Id}: {Name}";

  /// <inheritdoc />
  public override void SetIdIfNeeded()
  {
    // The key is assigned in memory because SQLite does not generate Guid primary keys; this call
    // must come before the insert, or every new group shares Guid.Empty and the inserts collide.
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
