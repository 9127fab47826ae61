using System;
using FullMotion.LiveForSpeed.InSim.Events;

namespace Live_for_G15
{
    /// <summary>
    /// No session, or no connection to the sim: nobody is tracked.
    /// </summary>
    class NoRace : Mode
    {
        public override void addPlayer(RaceTrackPlayer p)
        {
        }
    }
}
