/*
 * Flat, serializable carrier that pairs a station's identity, its optional direction and X, Y, Z
 * values with a single record's type, date, comment, value, unit, metric value and reason, so both
 * travel together in one object.
 */
using System;

namespace BralaNex.Model
{
    [Serializable]
    public class ModelMappingDataSourceDTO
    {
        public int StationId { get; set; }
        public string StationName { get; set; }
        public int? AirwayUnique { get; set; }
        public int? StationVerticalDirection { get; set; }
        public int? StationHorizontalDirection { get; set; }
        public double? X { get; set; }
        public double? Y { get; set; }
        public double? Z { get; set; }
        public long RecordId { get; set; }
        public int RecordTypeId { get; set; }
        public string RecordTypeName { get; set; }
        public DateTime? RecordDate { get; set; }
        public string RecordComment { get; set; }
        /// <summary>
        /// Nullable, so a record without a reading keeps null here rather than zero.
        /// </summary>
        public double? RecordValue { get; set; }
        public string RecordUnit { get; set; }
        public double? MetricValue { get; set; }
        public int? ReasonId { get; set; }
        public string ReasonName { get; set; }
    }
}
