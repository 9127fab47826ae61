/*
 * Starts the application by building a shared LFGBean, then the LCD output and InSim handler that
 * both work on it, and then polling forever at roughly 50 ms intervals. Each pass services the
 * reset and connect/disconnect flags on the bean and copies connection state into it. It then
 * derives the session mode and reacts to a mode change by resetting the handler, rebuilding
 * screens and starting or stopping OutGauge. Last, it redraws the active screen. The constructor
 * never returns normally, so any exception escapes to Main, which logs the static components and
 * returns.
 */
using System;

using System.Threading;
using log4net;
using log4net.Appender;
using Ixnetro.LgLcdFramework;
using FullMotion.LiveForSpeed.InSim;
using FullMotion.LiveForSpeed.InSim.Packet.Parser;
using FullMotion.LiveForSpeed.InSim.Exceptions;
using System.Reflection;
using FullMotion.LiveForSpeed.InSim.Events;
using FullMotion.LiveForSpeed.InSim.Enums;

namespace Live_for_G15
{
    class LFG
    {
        public LFG()
        {
            if (log.IsInfoEnabled)
                log.Info("Application [LFG] Start");

            // Created first because both the display and the handler take it.
            bean = new LFGBean();
            myController = new LFGLcdOutput(bean);

            myController.appendInitMessage("reading config\n");
            configuration = new LFGConfiguration();
            myController.appendInitMessage("setting up insim\n");
            handler = new LFGInSimHandler(configuration, bean);
            myController.appendInitMessage("insim handler initialized\n");
            myController.initializeAllScreens(bean);
            myController.writeInitMessage("\n\n");
            myController.appendInitMessage("Live for G15 loaded\n");
            myController.appendInitMessage("press button 3 to start insim\n");
            myController.appendInitMessage("press button 4 to exit\n");
            myController.Priority = LcdPriority.ASYNC_Background;
            

            // The order matters: checkModeChange compares the mode that updateConnectionStatus has
            // just derived against LastMode.
            while (true)
            {
                Thread.Sleep(50);
                this.handleResetRequest();
                this.handleConnectDisconnectRequest();
                this.updateConnectionStatus();
                this.checkModeChange();
                myController.refreshActiveScreen();
            }
        }

        private void handleConnectDisconnectRequest()
        {
            if (bean.RequestConnectDisconnect)
            {
                if (log.IsDebugEnabled)
                    log.Debug("Received connect/disconnect request.");

                // Cleared before the call, so a failed connect is not retried on every pass; the
                // LCD instead asks the user to try again.
                bean.RequestConnectDisconnect = false;

                try
                {
                    handler.requestConnectDisconnect();
                }
                catch (InSimHandlerException.NoVersion) { myController.appendInitMessage("ERROR connecting to insim\n"); myController.appendInitMessage("try again\n"); }
                catch (InSimHandlerException.NoInitialState) { myController.appendInitMessage("ERROR connecting to insim\n"); myController.appendInitMessage("try again\n"); }
                catch (InSimHandlerException.ConnectionFailed) { myController.appendInitMessage("ERROR connecting to insim\n"); myController.appendInitMessage("try again\n"); }

                if (log.IsDebugEnabled)
                    log.Debug("Connect/Reconnect done.");
            }
        }

        private void handleResetRequest()
        {
            if (bean.RequestReset)
            {
                if (log.IsDebugEnabled)
                    log.Debug("Received reset request.");

                // Cleared first, so each request is handled once.
                bean.RequestReset = false;

                handler.reset();
                myController.refreshAllScreens();

                if (log.IsDebugEnabled)
                    log.Debug("Reset done.");
            }
        }

        private void updateConnectionStatus()
        {
            if (handler.State.Equals(InSimHandler.HandlerState.Connected))
            {
                bean.IsInSimConnected = true;
                bean.CurrentLFSState = handler.CurrentLFSState;
            }
            else
            {
                if (bean.IsInSimConnected)
                {
                    bean.IsInSimConnected = false;
                }
                // Cleared while disconnected so the bean keeps no LFS state from an earlier
                // connection.
                bean.CurrentLFSState = null;
            }

            // Runs on every pass, connected or not.
            this.calculateCurrentMode();
        }

        private void calculateCurrentMode()
        {
            if (handler.State.Equals(InSimHandler.HandlerState.Connected))
            {
                // Checked in this order: qualifying, then no race, then a session without lap info
                // as practice, and anything else as a race.
                if (handler.CurrentLFSState.RaceState == RaceState.Qualifying)
                {
                    // A new mode object is made only when the kind changes, so the current one
                    // keeps its driver data across passes.
                    if (!(bean.Mode is Quali))
                    {
                        bean.Mode = new Quali();
                    }
                }
                else if (handler.CurrentLFSState.RaceState == RaceState.NoRace)
                {
                    if (!(bean.Mode is NoRace))
                    {
                        bean.Mode = new NoRace();
                    }
                }
                else if (handler.CurrentLFSState.RaceLaps.Type == LapInfoType.None)
                {
                    if (!(bean.Mode is Practice))
                    {
                        bean.Mode = new Practice();
                    }
                }
                else
                {
                    if (!(bean.Mode is Race))
                    {
                        bean.Mode = new Race();
                    }
                }
            }
            else
            {
                // While disconnected, a new NoRace replaces the mode on every pass.
                bean.Mode = new NoRace();
            }
        }

        private void checkModeChange()
        {
            // Modes are compared by ToString, and a null LastMode counts as a change, so the first
            // connected pass always rebuilds the screens.
            if (bean.IsInSimConnected && (bean.LastMode == null || !bean.LastMode.ToString().Equals(bean.Mode.ToString())))
            {
                Thread.Sleep(300);
                handler.reset();
                myController.initializeAllScreens(bean);
                myController.choseActiveScreen();
                // Recorded after the rebuild, so the next pass sees no change.
                bean.LastMode = bean.Mode;

                // OutGauge runs in every mode calculateCurrentMode can set except NoRace.
                if (bean.Mode is NoRace)
                {
                    handler.StopOutGauge();
                }
                else
                {
                    handler.StartOutGauge(5);
                }
            }
            else if (!bean.IsInSimConnected && bean.LastMode != null)
            {
                // After a disconnect that follows a recorded mode, the bean is reset and the
                // active screen is chosen again.
                bean.reset();
                myController.choseActiveScreen();
            }
        }

        static void Main(string[] args)
        {
            try
            {
                // The constructor holds the main loop, so this call only ends through an
                // exception.
                new LFG();
            }
            catch (Exception e)
            {
                log.Fatal("Fatal exception caught.", e);
                // The components are static fields so this static handler can log them; string
                // concatenation prints a null one as empty.
                log.Fatal("Content of bean:" + bean);
                log.Fatal("Content of handler:" + handler);
                log.Fatal("Content of controller:" + myController);
            }
        }

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static LFGLcdOutput myController;
        private static LFGInSimHandler handler;
        private static LFGConfiguration configuration;
        private static LFGBean bean;
    }
}
