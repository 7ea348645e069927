// Stand-in for the framework's sensor and settings types that the RAT X3 settings are made of.
namespace Saitek.Devices.Sensors
{
    public enum SupportedSensors
    {
        PMW3389,
    }

    /// <summary>
    /// The settings of one sensor, as a module hands them to the framework.
    /// </summary>
    public interface ISensorSettings
    {
    }
}

namespace Saitek.Devices.Sensors.PMW3389
{
    public class LiftHeight
    {
        public enum Distance : ushort
        {
            Off = 0,
            Plus2 = 1,
            Plus3 = 2,
            Calibrate = 3,
        }

        public Distance Value { get; set; }

        /// <summary>
        /// The distance is the byte at the index.
        /// </summary>
        public static Distance Deserialize(byte[] block, int index)
        {
            return (Distance)block[index];
        }
    }

    public class DpiValue
    {
        public DpiValue(ushort xAxis, ushort yAxis)
        {
            this.XAxis = xAxis;
            this.YAxis = yAxis;
        }

        public ushort XAxis { get; set; }

        public ushort YAxis { get; set; }
    }
}

namespace Saitek.Devices.Settings
{
    using System.Collections.Generic;

    public class PollRate
    {
        public enum Hz
        {
            Hz125,
            Hz250,
            Hz500,
            Hz1000,
            Hz2000,
            Hz3000,
        }

        public Hz Value { get; set; }
    }

    public class LedEffect
    {
        public enum EffectType
        {
            Static,
            Breathing,
            Pulse,
            Color,
            Wave,
        }

        public EffectType CurrentEffectType { get; set; }

        public int Brightness { get; set; }

        public int Speed { get; set; }
    }

    public class Colour
    {
        public Colour(byte r, byte g, byte b)
        {
            this.R = r;
            this.G = g;
            this.B = b;
        }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }
    }

    /// <summary>
    /// Which button each feature is on: an index into the module's feature button list, or 0xff
    /// for none.
    /// </summary>
    public class FeatureMapping
    {
        public enum Id
        {
            DpiCycling,
            DpiStageIncrease,
            DpiStageDecrease,
            PrecisionAim,
        }

        private readonly Dictionary<Id, byte> assignments = new Dictionary<Id, byte>();

        public byte GetFeatureAssignment(Id featureId)
        {
            byte buttonIndex;
            return this.assignments.TryGetValue(featureId, out buttonIndex) ? buttonIndex : (byte)0xff;
        }

        public void SetFeatureAssignment(Id featureId, byte buttonIndex)
        {
            this.assignments[featureId] = buttonIndex;
        }
    }
}
