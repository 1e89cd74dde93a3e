#nullable enable
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Grid;
using NLog;
using BralaNex.Model;
using BralaNex.Utility;

namespace BralaNex.DataAccess
{
  /// <summary>
  /// UI model for a soft-deleted station that can be selected for recovery.
  /// </summary>
  public class DeletedStationRecoveryRow : TrackChangeProperties
  {
    /// <summary>
    /// Checkbox column - user selects rows to recover.
    /// </summary>
    public bool Recover { get; set; } = true;

    /// <summary>
    /// Station ID (display only).
    /// </summary>
    [ReadOnly(true)]
    [GridCentre]
    public int StationId { get; set; }

    /// <summary>
    /// Station name (display only).
    /// </summary>
    [ReadOnly(true)]
    public string? StationName { get; set; }

    /// <summary>
    /// Mine (display only).
    /// </summary>
    [ReadOnly(true)]
    public string? Mine { get; set; }

    /// <summary>
    /// Group (display only).
    /// </summary>
    [ReadOnly(true)]
    public string? Group { get; set; }

    /// <summary>
    /// Level (display only).
    /// </summary>
    [ReadOnly(true)]
    public string? Level { get; set; }

    /// <summary>
    /// Description (display only).
    /// </summary>
    [ReadOnly(true)]
    public string? Description { get; set; }

    /// <summary>
    /// Area text (display only).
    /// </summary>
    [ReadOnly(true)]
    [GridCentre]
    public string? Area { get; set; }

    /// <summary>
    /// Who recorded the original station.
    /// </summary>
    [ReadOnly(true)]
    public string? RecordedBy { get; set; }

    /// <summary>
    /// When the station was deleted.
    /// </summary>
    [ReadOnly(true)]
    [GridCentre]
    public DateTime? DeletedDate { get; set; }

    /// <summary>
    /// Underlying station data (hidden from user, used for recovery operation).
    /// </summary>
    [GridHidden]
    public StationDataModel? Source { get; set; }

    /// <summary>
    /// Identify string for grid operations.
    /// </summary>
    public override string IdString => StationId.ToString();
  }

  /// <summary>
  /// Result of a recovery operation.
  /// </summary>
  public class DeletedItemsRecoveryResult
  {
    /// <summary>
    /// Number of records selected for recovery by user.
    /// </summary>
    public int SelectedCount { get; set; }

    /// <summary>
    /// Total number of database records actually recovered (includes station + all related records).
    /// This may be greater than SelectedCount if recovering a station also recovers related notes, etc.
    /// </summary>
    public int RecoveredRecordCount { get; set; }

    /// <summary>
    /// Number of records that failed to recover.
    /// </summary>
    public int FailedCount { get; set; }

    /// <summary>
    /// True if any recovery operations succeeded.
    /// </summary>
    public bool Success => RecoveredRecordCount > 0;
  }
}
