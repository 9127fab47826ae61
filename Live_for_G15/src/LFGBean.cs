using System;
using FullMotion.LiveForSpeed.InSim.Events;

namespace Live_for_G15
{
    /// <summary>
    /// State shared by the main loop, the InSim handler and the screens.
    /// </summary>
    class LFGBean
    {
        private Mode mode = new NoRace();
        private Mode lastMode;
        private State currentLFSState;
        private bool isInSimConnected = false;
        private bool requestConnectDisconnect = false;
        private bool requestReset = false;
        private Fuel fuel = new Fuel();

        public Mode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        /// <summary>
        /// The mode the screens were last set up for; null until the first mode after connecting.
        /// </summary>
        public Mode LastMode
        {
            get { return lastMode; }
            set { lastMode = value; }
        }

        public State CurrentLFSState
        {
            get { return currentLFSState; }
            set { currentLFSState = value; }
        }

        public bool IsInSimConnected
        {
            get { return isInSimConnected; }
            set { isInSimConnected = value; }
        }

        public bool RequestConnectDisconnect
        {
            get { return requestConnectDisconnect; }
            set { requestConnectDisconnect = value; }
        }

        public bool RequestReset
        {
            get { return requestReset; }
            set { requestReset = value; }
        }

        public Fuel Fuel
        {
            get { return fuel; }
        }

        public void reset()
        {
            lastMode = null;
            fuel.reset();
        }
    }
}
