// Replacement for the InSim client library: the handlers of InSimHandler's events.
using FullMotion.LiveForSpeed.InSim.Events;

namespace FullMotion.LiveForSpeed.InSim.EventHandlers
{
    public delegate void RaceTrackPlayerHandler(InSimHandler sender, RaceTrackPlayer e);
    public delegate void RaceTrackPlayerLeaveHandler(InSimHandler sender, RaceTrackPlayerLeave e);
    public delegate void RaceTrackCarResetHandler(InSimHandler sender, RaceTrackCarReset e);
    public delegate void RaceTrackPlayerLapHandler(InSimHandler sender, RaceTrackPlayerLap e);
    public delegate void RaceTrackPlayerSplitTimeHandler(InSimHandler sender, RaceTrackPlayerSplitTime e);
    public delegate void RaceTrackNodeLapHandler(InSimHandler sender, RaceTrackNodeLap e);
    public delegate void RaceTrackPlayerPenaltyHandler(InSimHandler sender, RaceTrackPlayerPenalty e);
    public delegate void RaceTrackPlayerPitlaneHandler(InSimHandler sender, RaceTrackPlayerPitlane e);
    public delegate void RaceTrackPlayerPitStopFinishHandler(InSimHandler sender, RaceTrackPlayerPitStopFinish e);
    public delegate void RaceTrackRaceStartHandler(InSimHandler sender, RaceTrackRaceStart e);
    public delegate void RaceTrackCarTakeoverHandler(InSimHandler sender, RaceTrackCarTakeover e);
    public delegate void RaceTrackNewConnectionHandler(InSimHandler sender, RaceTrackConnection e);
    public delegate void RaceTrackConnectionLeaveHandler(InSimHandler sender, RaceTrackConnectionLeave e);
    public delegate void RaceTrackPlayerRenameHandler(InSimHandler sender, RaceTrackPlayerRename e);
    public delegate void OutGaugeHandler(InSimHandler sender, OutGauge e);
}
