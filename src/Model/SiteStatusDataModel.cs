using System;
using SQLite;

namespace BralaNex.Model;

/// <summary>
/// Represents a site status record that can be stored in the offline SQLite database.
/// </summary>
[Serializable]
[Table("SiteStatuses")]
public class SiteStatusDataModel : TrackChangeProperties
{
  /// <summary>
  /// Gets or sets the unique identifier for the status item.
  /// </summary>
  [GridHidden]
  [PrimaryKey, AutoIncrement]
  public int Id { get; set; } = 0;

  /// <inheritdoc />
  public override string IdString => Id.ToString();

  /// <summary>
  /// Gets or sets the human-readable status description.
  /// </summary>
  [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Status is required")]
  public string Status { get; set; }

  /// <summary>
  /// Gets or sets a value indicating whether the status is active and should be displayed for users.
  /// </summary>
  [GridCentre, GridColumnWidth(70)]
  public bool IsActive { get; set; } = false;

  /// <inheritdoc />
  public override string ToString() => $"{Id}: {Status}";

  /// <inheritdoc />
  public override void UpdateFromJSON(string jsonString)
  {
    // The fields are filled from the JSON before tracking is reset.
    Newtonsoft.Json.JsonConvert.PopulateObject(jsonString, this);
    base.UpdateFromJSON(jsonString);
  }
}
