using System;
using FullMotion.LiveForSpeed.InSim.Events;

namespace Live_for_G15
{
    /// <summary>
    /// A race: drivers are ordered by how far round they are.
    /// </summary>
    class Race : Mode
    {
        public override void addPlayer(RaceTrackPlayer p)
        {
            if (getDriverByPlayerId(p.PlayerId) == null)
            {
                driver.Add(new TrackPlayer(p));
            }
        }

        public override void addNodes(RaceTrackNodeLap e)
        {
            Driver temp = getDriverByPlayerId(e.PlayerId);
            if (temp != null)
            {
                temp.setNode(e.Lap, e.Node, e.Position);
                driver.Sort();
            }
        }
    }
}
