/*
 * Tallies analysed import rows by status for a dry-run summary; every count is recomputed from
 * Results on each read, so rows added to the list show up without a refresh step.
 */
using System.Collections.Generic;
using System.Linq;

namespace BralaNex.Utils
{
    /// <summary>
    /// Dry-run summary of analysed import rows.
    /// </summary>
    public sealed class StationImportAnalysisSummary
    {
        public List<StationImportAnalysisResult> Results { get; private set; }
            = new List<StationImportAnalysisResult>();

        public int NewStationCount
        {
            get { return Results.Count(x => x.Status == ImportedStationStatus.NewStation); }
        }

        public int ExactDuplicateCount
        {
            get { return Results.Count(x => x.Status == ImportedStationStatus.ExactDuplicate); }
        }

        public int ConflictCount
        {
            get { return Results.Count(x => x.Status == ImportedStationStatus.Conflict); }
        }

        /// <summary>
        /// Counts the Ignored flag apart from Status, so an ignored row may also be counted under
        /// its status.
        /// </summary>
        public int IgnoredRowCount
        {
            get { return Results.Count(x => x.Ignored); }
        }
    }
}
