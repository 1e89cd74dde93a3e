// Stand-in for the host program's sensor types: plain data holders with the members the module uses.
using System;
using System.Collections.Generic;

namespace ChasmCommon
{
    /// <summary>How a sensor location is found.</summary>
    public enum LocationType { BySensorID }

    /// <summary>A station's place in the model and the airway it was mapped to.</summary>
    public class TypeSensorLocation
    {
        public LocationType LocationType { get; set; }
        public int SensorID { get; set; }
        public double? X { get; set; }
        public double? Y { get; set; }
        public double? Z { get; set; }
        public int AirwayID { get; set; }
        public int JointID { get; set; }
        public int AirwayNumberChannel1 { get; set; }
        public int AirwayNumberChannel2 { get; set; }
        public double FractAirwayNumberChannel2 { get; set; }
        public double ClosestAirwayDistance { get; set; } = double.MaxValue;
        public List<double> Distances { get; } = new List<double>();
    }

    /// <summary>One reading of a sensor (a station), or one data source when listing sources.</summary>
    public class TypeVentsimSensor
    {
        public int SensorID { get; set; }
        public int RecordType { get; set; }
        public double? MinRecordedValue { get; set; }
        public double? MaxRecordedValue { get; set; }
        public double? AverageValue { get; set; }
        public float Value { get; set; }
        public DateTime? DateTimeValue { get; set; }
        public DateTime? MeasureTime { get; set; }
        public int AirwayID { get; set; }
        public double? X { get; set; }
        public double? Y { get; set; }
        public double? Z { get; set; }
        public TypeSensorLocation SensorLocation { get; set; }
    }
}

namespace ChasmCommon.Annotations { internal static class Placeholder { } }
namespace ChasmCommon.Expected { internal static class Placeholder { } }
