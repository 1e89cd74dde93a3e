/*
 * Carries the values of one imported station row as settable properties, with no logic of its own.
 */
namespace BralaNex.Utils
{
    public sealed class ImportedStationRow
    {
        public int ExcelRowNumber { get; set; }
        public string StationName { get; set; }
        public string Description { get; set; }
        public string MineName { get; set; }
        public string LevelName { get; set; }
        public string GroupName { get; set; }
        public string RecordedByName { get; set; }
        /// <summary>
        /// Numeric values are nullable, so a value left absent stays null rather than being read as
        /// zero.
        /// </summary>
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
    }
}
