// Replacement for the InSim client library: what the sim reports, one class a line name.
using System;
using FullMotion.LiveForSpeed.InSim.Enums;

namespace FullMotion.LiveForSpeed.InSim.Events
{
    public class State
    {
        public RaceState RaceState { get; set; }
        public LapInfo RaceLaps { get; set; }
        public byte ViewedPlayerId { get; set; }
        public int NumberOfPlayers { get; set; }
    }

    public class RaceTrackPlayer
    {
        public byte PlayerId { get; set; }
        public string Playername { get; set; }
    }

    public class RaceTrackPlayerLeave
    {
        public byte PlayerId { get; set; }
    }

    public class RaceTrackCarReset
    {
        public byte PlayerId { get; set; }
    }

    public class RaceTrackPlayerLap
    {
        public byte PlayerId { get; set; }
        public TimeSpan LapTime { get; set; }
    }

    public class RaceTrackPlayerSplitTime
    {
        public byte PlayerId { get; set; }
        public int Split { get; set; }
        public TimeSpan TotalTime { get; set; }
    }

    public class RaceTrackNodeLap
    {
        public byte PlayerId { get; set; }
        public int Lap { get; set; }
        public int Node { get; set; }
        public int Position { get; set; }
    }

    public class RaceTrackMultiCarInfo
    {
    }

    public class RaceTrackPlayerPenalty
    {
        public byte PlayerId { get; set; }
        public Penalty NewPenalty { get; set; }
        public PenaltyReason Reason { get; set; }
    }

    public class RaceTrackPlayerPitlane
    {
        public byte PlayerId { get; set; }
        public Pitlane EventType { get; set; }
    }

    public class RaceTrackPlayerPitStopFinish
    {
        public byte PlayerId { get; set; }
        /// <summary>Milliseconds.</summary>
        public uint StopTime { get; set; }
    }

    public class RaceTrackRaceStart
    {
    }

    public class RaceTrackCarTakeover
    {
        public byte PlayerId { get; set; }
        public byte OldConnectionId { get; set; }
        public byte NewConnectionId { get; set; }
    }

    public class RaceTrackConnection
    {
        public byte ConnectionId { get; set; }
        public string Playername { get; set; }
    }

    public class RaceTrackConnectionLeave
    {
        public byte ConnectionId { get; set; }
    }

    public class RaceTrackPlayerRename
    {
        public byte ConnectionID { get; set; }
        public string PlayerName { get; set; }
    }

    public class OutGauge
    {
        /// <summary>0 to 1.</summary>
        public float Fuel { get; set; }
    }
}
