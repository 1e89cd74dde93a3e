/*
 * Holds an imported record row after mapping to a date, a station id, a recorder Guid and an
 * optional reason id, keeping the source row and an ignore flag with its reason.
 */
using System;
using System.Collections.Generic;

namespace BralaNex.Utils
{
    public sealed class MappedImportedRecordRow
    {
        public ImportedRecordRow SourceRow { get; set; }
        public DateTime RecordDate { get; set; }
        public int StationId { get; set; }
        public Guid RecordedById { get; set; }
        public int? ReasonId { get; set; }
        public bool IsIgnored { get; set; }
        public string IgnoreReason { get; set; }
        public List<ImportedMeasurement> Measurements { get; private set; }

        public MappedImportedRecordRow()
        {
            Measurements = new List<ImportedMeasurement>();
        }
    }
}
