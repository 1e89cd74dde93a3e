// Stand-in for the host program's object model: its current model, constants and geometry types;
// only the members the module uses.
using VentsimObjects;

namespace ChasmCommon
{
    public static class ChasmDefinesModule
    {
        public const double FEET_TO_METERS = 0.3048;
    }

    /// <summary>The host's one model and the state its mapping reads.</summary>
    public static class ChasmVentSimModel
    {
        private static readonly VentSimModel Model = new VentSimModel();

        public static int NoAirwaysToCopy;
        public static int NoValveAirways;
        public static bool HasCustomDecoderRing;
        public static bool HasFixedValveFile;
        public static string VentRecordPathFilename;
        public static bool DupChannelShowError;

        /// <summary>Set once the model's coordinates are in metres.</summary>
        public static bool bFeetToMeters;

        /// <summary>The model's origin; the stand-in keeps coordinates as they are given, at 0.</summary>
        public static double minXDim, minYDim, minZDim;

        /// <summary>The ID of the one airway shown alone, or -1 when the whole model is shown.</summary>
        public static int AirwayIDShown = -1;
        public static Airway AirwayShown;

        public static VentSimModel GetSingleton() => Model;
    }

    public struct vectordbl3
    {
        public double x, y, z;

        public vectordbl3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    /// <summary>One airway as a straight line from its joint j1 to its joint j2.</summary>
    public class lineSegmentTrue
    {
        public lineJoint j1 = new lineJoint();
        public lineJoint j2 = new lineJoint();

        /// <summary>The airway's ID.</summary>
        public int channel1ID;

        /// <summary>The index of the j1 joint in the model's joints.</summary>
        public int joint;
    }

    /// <summary>An end of a line: its x, y, z, and a fraction along the line for each.</summary>
    public class lineJoint
    {
        public double[] loc = new double[3];
        public double[] fractLoc = new double[3];
    }

    /// <summary>Where a point falls on a line.</summary>
    public struct pointInfoType
    {
        /// <summary>The fraction along the line, from j1 (0) to j2 (1), of the point nearest to it.</summary>
        public double fractDistFromLine;
    }
}
