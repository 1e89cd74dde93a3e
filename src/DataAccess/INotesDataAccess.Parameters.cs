/*
 * Holds plain data types for the notes data access: one history report row, the filters for the
 * history report, model mapping and duplicate checks, and the two password calls that this part
 * adds to INotesDataAccess. None of the classes has logic. Most filter values are nullable, and
 * the history filter's column flags start as true.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;

namespace BralaNex.DataAccess
{
    /// <summary>
    /// One row of the history report: the record's id and time, its station, who recorded it, the
    /// names of its mine, level and group, and its status, reason, activity and comment text. Value
    /// is the only nullable figure.
    /// </summary>
    public class HistoryBaseRow
    {
        public int RecordID { get; set; }

        public string Station { get; set; }

        public DateTime DateTime { get; set; }

        public string RecordedBy { get; set; }

        public string Status { get; set; }

        public string Reason { get; set; }

        public string Mine { get; set; }

        public string Level { get; set; }

        public string Group { get; set; }

        public string Activity { get; set; }

        public string Comments { get; set; }

        public string TypeName { get; set; }

        public double? Value { get; set; }
    }
    /// <summary>
    /// Filters for the history report. RecordedBy here is a Guid, while HistoryBaseRow.RecordedBy
    /// is a string.
    /// </summary>
    public class HistoryReportFilterParams
    {
        public int? StationId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? MineId { get; set; }
        public Guid? GroupId { get; set; }
        public Guid? LevelId { get; set; }
        public string Stope { get; set; }
        public int? ReasonId { get; set; }
        public string SiteStatus { get; set; }
        public Guid? RecordedBy { get; set; }

        // Column visibility options
        public bool IncludeSiteStatus { get; set; } = true;
        public bool IncludeReasonReading { get; set; } = true;
        public bool IncludeMineName { get; set; } = true;
        public bool IncludeLevelName { get; set; } = true;
        public bool IncludeGroupName { get; set; } = true;

    }

    /// <summary>
    /// Filters for the model mapping data. Mine and Level hold ids, an int and a Guid, not names.
    /// </summary>
    public class ModelMappingDataFilterParams
    {
        /// <summary>
        /// The starting date used to filter reading.Time.
        /// </summary>
        public DateTime? FromDate { get; set; }

        /// <summary>
        /// The ending date used to filter reading.Time.
        /// </summary>
        public DateTime? ToDate { get; set; }

        public int? StationId { get; set; }
        public int? ReasonForReading { get; set; }
        public List<int> RecordTypeIds { get; set; }
        public Guid? RecordedBy { get; set; }

        /// <summary>
        /// Optional: The mine used to filter stopes.
        /// </summary>
        public int? Mine { get; set; }

        /// <summary>
        /// Optional: The stope used to filter locations.
        /// </summary>
        public Guid? Level { get; set; }
    }

    /// <summary>
    /// A date range for duplicate checks; either end may be null.
    /// </summary>
    public class DuplicateCheckParameters
    {
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }

    public partial interface INotesDataAccess
    {
        Task<bool> RequestPasswordReset(PasswordResetRequestDto request);
        Task<bool> ChangeMyPassword(SelfPasswordChangeDto request);
    }
}
