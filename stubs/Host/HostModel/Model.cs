// Stand-in for the host program's object model: the airway model (joints, and airways between
// them) that the module maps station readings onto; only the members the module uses.
using System;
using System.Collections.Generic;

namespace VentsimObjects
{
    /// <summary>The host's airway model.</summary>
    public class VentSimModel
    {
        public List<Airway> AirwaysArray { get; } = new List<Airway>();
        public JointsGroup JointsGroup { get; } = new JointsGroup();
        public ValvesGroup ValvesGroup { get; } = new ValvesGroup();

        /// <summary>Airways kept with their values before a single airway's data is shown.</summary>
        public List<Airway> AirwaysBackup { get; } = new List<Airway>();

        public int HasCustomDecoderRing { get; set; }
        public int HasFixedValveFile { get; set; }
        public int dupChannelShowError { get; set; }
        public string VentRecordPathFilename { get; set; }
    }

    public class JointsGroup
    {
        public List<Joint> JointArray { get; } = new List<Joint>();
    }

    public class ValvesGroup
    {
        public List<Airway> ValveArray { get; } = new List<Airway>();
    }

    /// <summary>A point of the model where airways meet.</summary>
    public class Joint
    {
        public int RefNumber { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    /// <summary>An airway between two joints, with the readings mapped onto it.</summary>
    public class Airway
    {
        public int ID { get; set; }
        public Joint FromJoint { get; set; }
        public Joint ToJoint { get; set; }

        /// <summary>The station whose readings the airway shows.</summary>
        public int FromSensorID { get; set; }

        public float? Velocity { get; set; }
        public float? Temperature { get; set; }
        public float? Pressure { get; set; }

        // Fields, as the module passes them by reference.
        public DateTime? VelocityDateTime;
        public DateTime? TemperatureDateTime;
        public DateTime? PressureDateTime;

        /// <summary>The coordinates of an end of the airway: 0 its from joint, 1 its to joint.</summary>
        public double X(int end) => End(end).X;
        public double Y(int end) => End(end).Y;
        public double Z(int end) => End(end).Z;

        private Joint End(int end) => end == 0 ? FromJoint : ToJoint;
    }

    /// <summary>The model the host has open (only what the module reads).</summary>
    public class Ventsim3DModel
    {
        public static Ventsim3DModel Current { get; set; } = new Ventsim3DModel();

        public ModelInfo Info { get; } = new ModelInfo();
    }

    /// <summary>The details the host keeps about the model's user.</summary>
    public class ModelInfo
    {
        public string Username { get; set; }
        public string ContactEmail { get; set; }
        public string Name { get; set; }
        public string Company { get; set; }
    }
}
