using SQLite;
using System;
using System.ComponentModel;

namespace BralaNex.Model
{
    /// <summary>
    /// One velocity reading stored locally and tied to a record through RecordId; the grid
    /// attributes control which fields show and how wide they are.
    /// </summary>
    [Serializable]
    [Table("VelocityMeasurements")]
    public class VelocityMeasurementDataModel : TrackChangeProperties
    {
        /// <summary>
        /// Mainly used as a serial number. Not meant for display on a grid.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [GridHidden]
        public long Id { get; set; }
        /// <summary>
        /// Instead of using [PrimaryKey] this refers to link to a record in the recordDataModel 
        /// </summary>
        [GridHidden]
        public long RecordId { get; set; }
        /// <summary>
        /// When the value for the velocity was gathered
        /// </summary>
        public DateTime MeasuredAt { get; set; } = DateTime.Now;
        /// <summary>
        /// Value is in US Units
        /// </summary>
        [GridColumnWidth(70)]
        [GridCentre]
        public double Value { get; set; } = 0;
        ///// <summary>
        ///// If viewed in Metric units this is what the value is converted to
        ///// </summary>
        [GridHidden]
        [ReadOnly(true)]
        public double MetricValue { get; set; } = 0;
        ///// <summary>
        ///// This is calculated based on the reading of the instrument used to make the Value measurement
        ///// </summary>
        [ReadOnly(true)]
        [GridColumnWidth(70)]
        public string Unit { get; set; }
        /// <summary>
        /// Value is in US Units. Only used if using the InterpolatedPitot + Anemometer.
        /// </summary>
        [GridHidden]
        public double LengthValue { get; set; } = 0;
        /// <summary>
        /// If viewed in Metric units this is what the value is converted to. Only used if using the InterpolatedPitot + Anemometer.
        /// </summary>
        [GridHidden]
        [ReadOnly(true)]
        public double LengthMetricValue { get; set; } = 0;
        /// <summary>
        /// Only used if using the InterpolatedPitot + Anemometer.
        /// </summary>
        [GridHidden]
        public string LengthUnit { get; set; }
        /// <summary>
        /// Only used if using the InterpolatedPitot + Anemometer.
        /// </summary>
        [GridCentre]
        [GridColumnWidth(70)]
        public double CorrectionFactor { get; set; } = 1;
        /// <summary>
        /// Positive is water flowing from inlet to outlet, Negative is water flowing from outlet to inlet.
        /// This Value is either +- 1
        /// </summary>
        [GridHidden]
        public double DirectionFromCentre { get; set; } = 0;

        /// <summary>
        /// Left visible on the grid with default width and alignment, since it carries no grid
        /// attributes.
        /// </summary>
        public string Comment { get; set; } = null;
        /// <summary>
        /// When there are multiple measurements at the same location. This flag is useful for determining which measurements are the ones that need
        /// to be exported to the report in Ventsim
        /// </summary>     
        [GridHidden]
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Mainly used for debugging purposes. Allows a quick view of values in a textbox.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // MeasuredAt goes through the SQLite date format so the text matches what is stored,
            // for example "12;4;<date>;350".
            return $"{Id};{RecordId};{MeasuredAt.ToStringSQLite()};{Value}";
        }

        /// <summary>
        /// Fills the measurement from the JSON.
        /// </summary>
        public override void UpdateFromJSON(string jsonString)
        {
            Newtonsoft.Json.JsonConvert.PopulateObject(jsonString, this);
        }
    }
}
