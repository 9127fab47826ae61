// Replacement for the InSim client library: talks to the sim, or to its stand-in (nc playing a
// session file), one line each way, "Name {json}", over TCP.
using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using FullMotion.LiveForSpeed.InSim.EventHandlers;
using FullMotion.LiveForSpeed.InSim.Exceptions;
using FullMotion.LiveForSpeed.InSim.Packet.Parser;

namespace FullMotion.LiveForSpeed.InSim
{
    public class HandlerConfiguration
    {
        public string ProgramName { get; set; }
        public string LFSHost { get; set; }
        public int LFSHostPort { get; set; }
        public string AdminPass { get; set; }
        public bool UseTCP { get; set; }
    }

    public class InSimHandler
    {
        public enum HandlerState { Closed, Connected }

        private const int InitialTimeout = 5000;

        private readonly HandlerConfiguration configuration = new HandlerConfiguration();
        private HandlerState state = HandlerState.Closed;
        private Events.State currentLFSState;
        private TcpClient client;
        private StreamReader reader;
        private StreamWriter writer;

        // Raised for the sim's line of the same name, through reflection; see Dispatch.
#pragma warning disable 0067
        public event RaceTrackPlayerHandler RaceTrackPlayer;
        public event RaceTrackPlayerLeaveHandler RaceTrackPlayerLeave;
        public event RaceTrackCarResetHandler RaceTrackCarReset;
        public event RaceTrackPlayerLapHandler RaceTrackPlayerLap;
        public event RaceTrackPlayerSplitTimeHandler RaceTrackPlayerSplitTime;
        public event RaceTrackNodeLapHandler RaceTrackNodeLap;
        public event RaceTrackPlayerPenaltyHandler RaceTrackPlayerPenalty;
        public event RaceTrackPlayerPitlaneHandler RaceTrackPlayerPitlane;
        public event RaceTrackPlayerPitStopFinishHandler RaceTrackPlayerPitStopFinish;
        public event RaceTrackRaceStartHandler RaceTrackRaceStart;
        public event RaceTrackCarTakeoverHandler RaceTrackCarTakeover;
        public event RaceTrackNewConnectionHandler RaceTrackConnection;
        public event RaceTrackConnectionLeaveHandler RaceTrackConnectionLeave;
        public event RaceTrackPlayerRenameHandler RaceTrackPlayerRename;
        public event OutGaugeHandler OutGauge;
#pragma warning restore 0067

        public HandlerConfiguration Configuration
        {
            get { return configuration; }
        }

        public HandlerState State
        {
            get { return state; }
        }

        public Events.State CurrentLFSState
        {
            get { return currentLFSState; }
        }

        /// <summary>
        /// Connects, introduces the program, and waits for the sim's version and state; then a
        /// background thread reads the sim's lines.
        /// </summary>
        public void Initialize()
        {
            try
            {
                // UseTCP is never read: this stub always opens a TCP connection, while the library
                // connects over UDP when it is false.
                client = new TcpClient(configuration.LFSHost, configuration.LFSHostPort);
            }
            catch (SocketException e)
            {
                throw new InSimHandlerException.ConnectionFailed(e.Message);
            }
            NetworkStream stream = client.GetStream();
            reader = new StreamReader(stream, new UTF8Encoding(false));
            writer = new StreamWriter(stream, new UTF8Encoding(false));
            writer.NewLine = "\n";
            writer.AutoFlush = true;
            Send("ISI", new { configuration.ProgramName, configuration.AdminPass });

            stream.ReadTimeout = InitialTimeout;
            if (LineParser.GetName(ReadInitialLine()) != "Version")
            {
                Disconnect();
                throw new InSimHandlerException.NoVersion();
            }
            string line = ReadInitialLine();
            if (LineParser.GetName(line) != "State")
            {
                Disconnect();
                throw new InSimHandlerException.NoInitialState();
            }
            currentLFSState = (Events.State)LineParser.Parse(line);
            stream.ReadTimeout = Timeout.Infinite;

            state = HandlerState.Connected;
            StreamReader input = reader;
            Thread thread = new Thread(delegate() { Read(input); });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Close()
        {
            Send("TINY", new { SubType = "CLOSE" });
            Disconnect();
        }

        public void RequestPlayerInfo()
        {
            Send("TINY", new { SubType = "NPL" });
        }

        public void RequestConnectionInfo()
        {
            Send("TINY", new { SubType = "NCN" });
        }

        public void SendMessage(string message)
        {
            Send("MST", new { Message = message });
        }

        public void SendMessageToPlayer(string message, byte playerId)
        {
            Send("MTC", new { Message = message, PlayerId = playerId });
        }

        public void ShowButton(LfsButton button, byte connectionId)
        {
            Send("BTN", new { ConnectionId = connectionId, button.Id, button.Left, button.Top, button.Width, button.Height, button.Color, button.Text });
        }

        public void DeleteButton(byte id, byte connectionId)
        {
            Send("BFN", new { ConnectionId = connectionId, Id = id });
        }

        public void StartOutGauge(int interval)
        {
            Send("SSG", new { Interval = interval });
        }

        public void StopOutGauge()
        {
            StartOutGauge(0);
        }

        /// <summary>
        /// Sends nothing while no connection is open.
        /// </summary>
        private void Send(string name, object body)
        {
            StreamWriter output = writer;
            if (output != null)
            {
                output.WriteLine(LineParser.Format(name, body));
            }
        }

        /// <summary>
        /// The next line, or an empty one when the sim said nothing in time or hung up.
        /// </summary>
        private string ReadInitialLine()
        {
            try
            {
                return reader.ReadLine() ?? "";
            }
            catch (IOException)
            {
                return "";
            }
        }

        private void Disconnect()
        {
            state = HandlerState.Closed;
            writer = null;
            reader = null;
            client.Close();
        }

        private void Read(StreamReader input)
        {
            try
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    try
                    {
                        Dispatch(line);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e.InnerException ?? e);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            // A connection opened since then is left alone.
            if (reader == input)
            {
                Disconnect();
            }
        }

        /// <summary>
        /// A State line replaces the current state; any other line raises the event named as its class.
        /// </summary>
        private void Dispatch(string line)
        {
            object e = LineParser.Parse(line);
            if (e is Events.State)
            {
                currentLFSState = (Events.State)e;
                return;
            }
            FieldInfo field = typeof(InSimHandler).GetField(e.GetType().Name, BindingFlags.Instance | BindingFlags.NonPublic);
            Delegate handlers = field == null ? null : (Delegate)field.GetValue(this);
            if (handlers != null)
            {
                handlers.DynamicInvoke(this, e);
            }
        }
    }
}
