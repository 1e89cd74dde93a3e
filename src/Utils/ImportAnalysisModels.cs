/*
 * Describes the outcome of analysing imported rows: each result ties a mapped row either to a new
 * record or to an existing record id, and it carries a status for each measurement. The summary
 * keeps the results and computes its counts with LINQ on every property read, so each count
 * reflects the list at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BralaNex.Utils
{
    public sealed class ImportAnalysisResult
    {
        public MappedImportedRecordRow ImportedRow { get; set; }
        public bool CreateNewRecord { get; set; }
        public long? ExistingRecordId { get; set; }
        public bool Ignored { get; set; }
        public string IgnoreReason { get; set; }
        /// <summary>
        /// Only the constructor assigns this list, so it starts empty instead of null and callers
        /// add to it rather than replace it.
        /// </summary>
        public List<MeasurementImportAnalysis> Measurements { get; private set; }

        public ImportAnalysisResult()
        {
            Measurements = new List<MeasurementImportAnalysis>();
        }
    }

    public sealed class MeasurementImportAnalysis
    {
        public ImportedMeasurement ImportedMeasurement { get; set; }
        public ImportedMeasurementStatus Status { get; set; }
        public long? ExistingRecordId { get; set; }
        public long? ExistingSelectedRecordTypeId { get; set; }
        public double? ExistingMetricValue { get; set; }
        public double? ExistingValue { get; set; }
    }

    public sealed class NoteImportAnalysisSummary
    {
        public List<ImportAnalysisResult> Results { get; private set; }

        public NoteImportAnalysisSummary()
        {
            Results = new List<ImportAnalysisResult>();
        }

        public int NewRecordCount => Results.Count(x => x.CreateNewRecord);
        /// <summary>
        /// Any result with CreateNewRecord false is counted here, including results marked Ignored.
        /// </summary>
        public int ExistingRecordUpdateCount => Results.Count(x => !x.CreateNewRecord);
        /// <summary>
        /// Two statuses count as new. Across results with NewRecordMeasurement,
        /// NewMeasurementForExistingRecord and ExactDuplicate, this returns 2.
        /// </summary>
        public int NewMeasurementCount => Results.SelectMany(x => x.Measurements).Count(m => m.Status == ImportedMeasurementStatus.NewRecordMeasurement || m.Status == ImportedMeasurementStatus.NewMeasurementForExistingRecord);
        public int ExactDuplicateCount => Results.SelectMany(x => x.Measurements).Count(m => m.Status == ImportedMeasurementStatus.ExactDuplicate);
        public int ConflictCount => Results.SelectMany(x => x.Measurements).Count(m => m.Status == ImportedMeasurementStatus.ValueConflict);
        public int DuplicateWithinFileCount => Results.SelectMany(x => x.Measurements).Count(m => m.Status == ImportedMeasurementStatus.DuplicateWithinImportFile);
        public int IgnoredRowCount => Results.Count(x => x.Ignored);
    }
}
