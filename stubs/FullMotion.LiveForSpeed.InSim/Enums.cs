// Replacement for the InSim client library: the enums that the programs use.
namespace FullMotion.LiveForSpeed.InSim.Enums
{
    public enum RaceState { NoRace, Race, Qualifying }

    public enum Penalty { None, DriveThrough, DriveThroughValid, StopGo, StopGoValid }

    public enum PenaltyReason { Admin, StopShort, Speeding }

    public enum Pitlane { Enter, StopGo }

    public enum ButtonColor { Dark }
}
