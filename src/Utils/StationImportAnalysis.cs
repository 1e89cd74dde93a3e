using System;

namespace BralaNex.Utils
{
    /// <summary>
    /// One Excel row after scope IDs have been selected by the user and its
    /// human readable level/group names have been mapped to database IDs.
    /// </summary>
    public sealed class MappedImportedStationRow
    {
        /// <summary>
        /// Original parsed Excel content and provenance.
        /// </summary>
        public ImportedStationRow SourceRow { get; set; }

        /// <summary>
        /// Selected mine scope used by the import action.
        /// </summary>
        public int MineId { get; set; }

        /// <summary>
        /// Resolved target level for the selected mine.
        /// </summary>
        public Guid LevelId { get; set; }

        /// <summary>
        /// Resolved target group for the selected mine.
        /// </summary>
        public Guid GroupId { get; set; }

        /// <summary>
        /// Resolved surveyor/person, or null when the row has no valid surveyor.
        /// </summary>
        public Guid? RecordedById { get; set; }

        /// <summary>
        /// Marks a row to be skipped; IgnoreReason is expected to explain why when this is true.
        /// </summary>
        public bool IsIgnored { get; set; }

        public string IgnoreReason { get; set; }
    }

    /// <summary>
    /// Diagnostic classification for one mapped import row.
    /// </summary>
    public sealed class StationImportAnalysisResult
    {
        /// <summary>
        /// The mapped row this classification was computed from, kept so the review grid can show
        /// its values.
        /// </summary>
        public MappedImportedStationRow ImportedRow { get; set; }

        /// <summary>
        /// Identifies the matching existing station, when there is one.
        /// </summary>
        public int? ExistingStationId { get; set; }

        /// <summary>
        /// Diagnostic outcome only; the action actually taken is chosen separately in the review
        /// row.
        /// </summary>
        public ImportedStationStatus Status { get; set; }

        /// <summary>
        /// Counted by the summary independently of Status, so an ignored row still adds to one of
        /// the status counts.
        /// </summary>
        public bool Ignored { get; set; }

        public string IgnoreReason { get; set; }
    }

    /// <summary>
    /// Review-grid state for one import row. Status holds the diagnostic
    /// classification; Action/Selected hold the user's editable choice.
    /// </summary>
    public sealed class StationImportReviewRow
    {
        /// <summary>
        /// Takes the row's values and status from the analysis; the action is left to the caller.
        /// </summary>
        public StationImportReviewRow(StationImportAnalysisResult result)
        {
            var source = result.ImportedRow.SourceRow;
            ExcelRowNumber = source.ExcelRowNumber;
            ExistingStationId = result.ExistingStationId;
            StationName = source.StationName;
            Description = source.Description;
            MineId = result.ImportedRow.MineId;
            LevelId = result.ImportedRow.LevelId;
            GroupId = result.ImportedRow.GroupId;
            RecordedById = result.ImportedRow.RecordedById;
            X = source.X;
            Y = source.Y;
            Z = source.Z;
            PlanX = source.PlanX;
            PlanY = source.PlanY;
            PlanZ = source.PlanZ;
            Area = source.Area;
            AreaUnit = source.AreaUnit;
            HorizontalBearing = source.HorizontalBearing;
            VerticalDirection = source.VerticalDirection;
            Status = result.Status;
        }

        /// <summary>
        /// Spreadsheet row number, used to point the user back to the source line.
        /// </summary>
        public int ExcelRowNumber { get; set; }
        /// <summary>
        /// Null when no existing station matched, as for a new row.
        /// </summary>
        public int? ExistingStationId { get; set; }
        public string StationName { get; set; }
        public string Description { get; set; }
        public int MineId { get; set; }
        public Guid LevelId { get; set; }
        public Guid GroupId { get; set; }
        public Guid? RecordedById { get; set; }
        public double? X { get; set; }
        public double? Y { get; set; }
        public double? Z { get; set; }
        public double? PlanX { get; set; }
        public double? PlanY { get; set; }
        public double? PlanZ { get; set; }
        public double? Area { get; set; }
        public string AreaUnit { get; set; }
        public int? HorizontalBearing { get; set; }
        public int? VerticalDirection { get; set; }

        /// <summary>
        /// Set from the analysis and not meant for editing; Action and Selected carry the user's
        /// choice.
        /// </summary>
        public ImportedStationStatus Status { get; set; }
        public ImportReviewAction Action { get; set; }
        public bool Selected { get; set; }
    }
}
