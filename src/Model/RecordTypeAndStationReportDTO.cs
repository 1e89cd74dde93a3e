/*
 * Serializable report row joining a station with one record: the record type's short and full
 * names, its date, value, unit and metric value, an optional reason, and activity and site status
 * text.
 */
using System;


namespace BralaNex.Model
{
    [Serializable]
    public class RecordTypeAndStationReportDTO
    {
        public long SelectedRecordTypesId { get; set; }
        public long RecordID { get; set; }
        public int StationId { get; set; }
        public string StationName { get; set; }
        public DateTime? RecordDate { get; set; }
        public string RecordTypeShortName { get; set; }
        public string RecordTypeFullName { get; set; }
        /// <summary>
        /// Unlike RecordDate and ReasonId, Value and MetricValue are not nullable, so an absent
        /// reading shows as zero.
        /// </summary>
        public double Value { get; set; }
        public string Unit { get; set; }
        public double MetricValue { get; set; }
        public int? ReasonId { get; set; }
        public string ReasonForReading { get; set; }
        public string Activity { get; set; }
        public string SiteStatus { get; set; }
    }
}
