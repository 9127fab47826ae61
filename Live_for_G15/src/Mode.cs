using System;
using System.Collections.Generic;
using FullMotion.LiveForSpeed.InSim.Events;

namespace Live_for_G15
{
    /// <summary>
    /// The kind of session the sim runs, with its drivers in the order the screens show them.
    /// </summary>
    abstract class Mode
    {
        protected List<Driver> driver = new List<Driver>();

        public abstract void addPlayer(RaceTrackPlayer p);

        public virtual void addNodes(RaceTrackNodeLap e)
        {
        }

        public virtual void addCars(RaceTrackMultiCarInfo e)
        {
        }

        public virtual void addLap(RaceTrackPlayerLap e)
        {
            Driver temp = getDriverByPlayerId(e.PlayerId);
            if (temp != null)
            {
                temp.addLap(e);
            }
        }

        public virtual void addSplit(RaceTrackPlayerSplitTime e)
        {
            Driver temp = getDriverByPlayerId(e.PlayerId);
            if (temp != null)
            {
                temp.addSplit(e);
            }
        }

        /// <returns>The driver with this player id, or null if there is none.</returns>
        public Driver getDriverByPlayerId(byte playerId)
        {
            foreach (Driver temp in driver)
            {
                if (temp.info.PlayerId == playerId)
                {
                    return temp;
                }
            }
            return null;
        }

        /// <returns>The 1-based place of the driver in the list.</returns>
        public int getPositionByDriver(Driver d)
        {
            return driver.IndexOf(d) + 1;
        }

        /// <returns>The driver at the 1-based place, or null outside 1 to the number of drivers.</returns>
        public Driver getDriverAtPosition(int position)
        {
            if (position < 1 || position > driver.Count)
            {
                return null;
            }
            return driver[position - 1];
        }
    }
}
