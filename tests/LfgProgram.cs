/*
 * Sets up LFG for tests without running its constructor: an uninitialized LFG gets its static
 * bean, output and handler by reflection, with the handler aimed at a FakeSim on loopback. Poll
 * calls four private loop steps by name, in order, then redraws the active screen. Connect and
 * Send drive the fake sim and wait until the program has taken in what it sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Ixnetro.LgLcdFramework;
using Live_for_G15;
using Xunit;

namespace Tests
{
    /// <summary>
    /// LFG's parts made and joined as its constructor does; Poll runs one pass of its loop.
    /// </summary>
    class LfgProgram : IDisposable
    {
        public readonly FakeSim Sim = new FakeSim();
        public readonly LFGBean Bean = new LFGBean();
        public readonly LFGLcdOutput Output;
        public readonly LFGInSimHandler Handler;
        /// <summary>
        /// GetUninitializedObject skips LFG's constructor, so none of its setup runs; the fields
        /// its steps read are set in the constructor below.
        /// </summary>
        private readonly LFG lfg = (LFG)FormatterServices.GetUninitializedObject(typeof(LFG));

        public LfgProgram()
        {
            Output = new LFGLcdOutput(Bean);
            Handler = new LFGInSimHandler(new LFGConfiguration(), Bean);
            Handler.Configuration.LFSHostPort = Sim.Port;
            Output.initializeAllScreens(Bean);
            // The fields are static, so the target is null; a field name that no longer exists
            // makes GetField return null and this line throw.
            foreach (KeyValuePair<string, object> field in new Dictionary<string, object> { { "bean", Bean }, { "myController", Output }, { "handler", Handler } })
                typeof(LFG).GetField(field.Key, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, field.Value);
        }

        public void Poll()
        {
            foreach (string step in new[] { "handleResetRequest", "handleConnectDisconnectRequest", "updateConnectionStatus", "checkModeChange" })
            {
                try
                {
                    typeof(LFG).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(lfg, null);
                }
                catch (TargetInvocationException e)
                {
                    // Reflection wraps whatever the step throws; rethrowing the inner exception
                    // lets the test see its real type, though the stack trace restarts here.
                    throw e.InnerException;
                }
            }
            Output.refreshActiveScreen();
        }

        /// <summary>Presses and releases a soft button, as the device reports it.</summary>
        public void Press(int button)
        {
            MethodInfo changed = typeof(LcdOutput).GetMethod("OnSoftButtonChanged", BindingFlags.Instance | BindingFlags.NonPublic);
            // Button n is bit n-1 of the mask, so button 3 sends 4; the second call, with 0, is
            // the release.
            changed.Invoke(Output, new object[] { 0, 1 << (button - 1), IntPtr.Zero });
            changed.Invoke(Output, new object[] { 0, 0, IntPtr.Zero });
        }

        /// <summary>Presses the connect button and polls while the sim answers with its greeting.</summary>
        public void Connect(params string[] greeting)
        {
            Press(3);
            // Poll runs on a task so that Accept and the greeting can go on while it is still
            // connecting; the wait allows 10 s.
            Task poll = Task.Run(new Action(Poll));
            Sim.Accept();
            Sim.Send(greeting);
            Assert.True(poll.Wait(10000));
        }

        public void ConnectTo(string state)
        {
            Connect(FakeSim.Version, state);
            Assert.True(Bean.IsInSimConnected);
        }

        /// <summary>Sends the lines and a state line after them, and waits until that has been read.</summary>
        public void Send(string state, params string[] lines)
        {
            object before = Handler.CurrentLFSState;
            Sim.Send(lines);
            Sim.Send(state);
            // At most 250 sleeps of 20 ms, about 5 s; the state is compared by reference, so only
            // a newly read state line ends the wait.
            for (int i = 0; i < 250 && Handler.CurrentLFSState == before; i++)
                Thread.Sleep(20);
            Assert.NotSame(before, Handler.CurrentLFSState);
        }

        /// <summary>The visible texts of a screen, in the order they were added.</summary>
        public static string Texts(LcdCollection screen)
        {
            List<LcdControl> controls = (List<LcdControl>)typeof(LcdCollection).GetField("lcdControls", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);
            return string.Join("|", controls.OfType<LcdText>().Where(text => text.Visible).Select(text => text.Text));
        }

        public void Dispose()
        {
            if (Handler.State == FullMotion.LiveForSpeed.InSim.InSimHandler.HandlerState.Connected)
                Handler.Close();
            Sim.Dispose();
        }
    }
}
