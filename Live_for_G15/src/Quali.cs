/*
 * Handles qualifying sessions by keeping one QualiDriver per player id and re-sorting the driver
 * list whenever a lap or split time updates a driver, so the list order follows the latest timing.
 * Node and multi-car updates are ignored in this mode, and events for unknown player ids are
 * dropped.
 */
using System;
using FullMotion.LiveForSpeed.InSim.Events;

namespace Live_for_G15
{
    class Quali : Mode
    {
        public override void addPlayer(RaceTrackPlayer p)
        {
            Driver temp = getDriverByPlayerId(p.PlayerId);

            // A player already in the list is not added a second time.
            if (temp == null)
            {
                driver.Add(new QualiDriver(p));
            }
        }

        public override void addNodes(RaceTrackNodeLap e)
        {
        }

        public override void addCars(RaceTrackMultiCarInfo e)
        {
        }

        public override void addLap(RaceTrackPlayerLap e)
        {
            Driver temp = getDriverByPlayerId(e.PlayerId);
            if (temp != null)
            {
                temp.addLap(e);
                driver.Sort();
            }
        }

        public override void addSplit(RaceTrackPlayerSplitTime e)
        {
            Driver temp = getDriverByPlayerId(e.PlayerId);
            if (temp != null)
            {
                temp.addSplit(e);
                driver.Sort();
            }
        }
    }
}
