using System;
using FullMotion.LiveForSpeed.InSim.Events;

namespace Live_for_G15
{
    /// <summary>
    /// A session with no race length: drivers keep their lap times.
    /// </summary>
    class Practice : Mode
    {
        public override void addPlayer(RaceTrackPlayer p)
        {
            if (getDriverByPlayerId(p.PlayerId) == null)
            {
                driver.Add(new QualiDriver(p));
            }
        }
    }
}
