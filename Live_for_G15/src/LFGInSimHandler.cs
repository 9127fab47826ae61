using System;
using FullMotion.LiveForSpeed.InSim;
using FullMotion.LiveForSpeed.InSim.EventHandlers;
using FullMotion.LiveForSpeed.InSim.Events;

namespace Live_for_G15
{
    /// <summary>
    /// The connection to the sim: hands its events to the current mode and the fuel figures.
    /// </summary>
    class LFGInSimHandler : InSimHandler
    {
        private LFGBean bean;

        /// <summary>
        /// When the race started, for the refuel amount of timed races.
        /// </summary>
        private DateTime raceStart = DateTime.Now;

        public LFGInSimHandler(LFGConfiguration configuration, LFGBean aBean)
        {
            bean = aBean;
            Configuration.ProgramName = "Live for G15";
            Configuration.LFSHost = configuration.LFSHost;
            Configuration.LFSHostPort = configuration.InSimPort;
            Configuration.AdminPass = configuration.AdminPassword;
            Configuration.UseTCP = true;

            RaceTrackPlayer += new RaceTrackPlayerHandler(handler_RaceTrackPlayer);
            RaceTrackPlayerSplitTime += new RaceTrackPlayerSplitTimeHandler(handler_RaceTrackPlayerSplitTime);
            RaceTrackNodeLap += new RaceTrackNodeLapHandler(handler_RaceTrackNodeLap);
            RaceTrackPlayerLap += new RaceTrackPlayerLapHandler(handler_RaceTrackPlayerLap);
            RaceTrackRaceStart += new RaceTrackRaceStartHandler(handler_RaceTrackRaceStart);
            OutGauge += new OutGaugeHandler(handler_OutGauge);
        }

        /// <summary>
        /// Closes the connection when connected, else connects; a failed connect throws its
        /// InSimHandlerException to the caller.
        /// </summary>
        public void requestConnectDisconnect()
        {
            if (State == HandlerState.Connected)
            {
                Close();
            }
            else
            {
                Initialize();
            }
        }

        /// <summary>
        /// Starts the fuel figures and the race clock anew and asks the sim for the players again.
        /// </summary>
        public void reset()
        {
            bean.Fuel.reset();
            raceStart = DateTime.Now;
            RequestPlayerInfo();
        }

        private void handler_RaceTrackPlayer(InSimHandler sender, RaceTrackPlayer e)
        {
            bean.Mode.addPlayer(e);
        }

        private void handler_RaceTrackPlayerSplitTime(InSimHandler sender, RaceTrackPlayerSplitTime e)
        {
            bean.Mode.addSplit(e);
        }

        private void handler_RaceTrackNodeLap(InSimHandler sender, RaceTrackNodeLap e)
        {
            bean.Mode.addNodes(e);
        }

        /// <summary>
        /// The fuel figures are those of the viewed car, so only its laps count for them.
        /// </summary>
        private void handler_RaceTrackPlayerLap(InSimHandler sender, RaceTrackPlayerLap e)
        {
            bean.Mode.addLap(e);

            Driver driver = bean.Mode.getDriverByPlayerId(e.PlayerId);
            if (driver != null && e.PlayerId == CurrentLFSState.ViewedPlayerId)
            {
                bean.Fuel.calculateFuelConsumption();
                bean.Fuel.calculateFuelAlert(bean.Mode, CurrentLFSState, driver.LapsDone, raceStart);
            }
        }

        private void handler_RaceTrackRaceStart(InSimHandler sender, RaceTrackRaceStart e)
        {
            raceStart = DateTime.Now;
            bean.RequestReset = true;
        }

        private void handler_OutGauge(InSimHandler sender, OutGauge e)
        {
            bean.Fuel.Currentfuel = e.Fuel;
        }
    }
}
