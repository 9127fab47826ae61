// Replacement for the InSim client library: the length of a race.
namespace FullMotion.LiveForSpeed.InSim
{
    public enum LapInfoType { None, Laps, Time }

    /// <summary>
    /// A race of Value laps, or of Value hours when the type is Time; None is practice.
    /// </summary>
    public class LapInfo
    {
        public LapInfoType Type { get; set; }
        public int Value { get; set; }
    }
}
