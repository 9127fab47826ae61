/*
 * End-to-end tests run PenaltyResetTracker.Run on its own thread against a FakeSim that plays the
 * server end of the connection. Each test sends event lines to the tracker and asserts the exact
 * lines it sends back, in order. Start does the handshake and seeds two drivers: connection and
 * player 1 for Ann, and 2 for Bob. It also swaps the console for an Enter-driven reader and a
 * StringWriter. Stop presses Enter and waits for the run to end, and Dispose calls it if a test
 * left the run going, then disposes the sim and deletes the temporary log file.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using FullMotion.LiveForSpeed.InSim.Exceptions;
using PenaltyReset;
using Xunit;

namespace Tests
{
    public class PenaltyResetTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test gets its own sim,
        /// config, event and log file.
        /// </summary>
        private readonly FakeSim sim = new FakeSim();
        private readonly ConfigurationOptions config = new ConfigurationOptions();
        /// <summary>
        /// Stays unsignalled until Stop sets it, so the tracker's wait for Enter blocks for the
        /// whole test.
        /// </summary>
        private readonly ManualResetEvent enter = new ManualResetEvent(false);
        /// <summary>
        /// Collects everything the tracker writes to Console.Out, so the log file can be compared
        /// with it in LogLeavesOutColourCodes.
        /// </summary>
        private readonly StringWriter console = new StringWriter();
        /// <summary>
        /// GetTempFileName creates an empty file. The configuration test also uses it as a scratch
        /// XML file.
        /// </summary>
        private readonly string logFile = Path.GetTempFileName();
        /// <summary>
        /// The real console streams are saved here by Start and put back by Stop.
        /// </summary>
        private TextReader stdin;
        private TextWriter stdout;
        /// <summary>
        /// Null whenever no tracker run is active; Dispose relies on this to decide whether Stop is
        /// still owed.
        /// </summary>
        private Thread run;

        /// <summary>Standard input that gives one empty line once Enter is pressed.</summary>
        private class EnterReader : TextReader
        {
            private readonly ManualResetEvent enter;

            public EnterReader(ManualResetEvent enter)
            {
                this.enter = enter;
            }

            /// <summary>
            /// Blocks until enter is set and then returns an empty line. Because a ManualResetEvent
            /// stays set, any later call returns at once as well.
            /// </summary>
            public override string ReadLine()
            {
                enter.WaitOne();
                return "";
            }
        }

        /// <summary>
        /// Points the tracker at the sim's port and the temporary log. A test may change config
        /// further before calling Start, as StopFinishRemovesTheInstructions does.
        /// </summary>
        public PenaltyResetTests()
        {
            config.connectionOptions.Port = sim.Port;
            config.loggingOptions.LogFileName = logFile;
        }

        /// <summary>Runs the tracker as Program does, against the sim, with Ann and Bob on track.</summary>
        private void Start()
        {
            // The console is swapped before the thread starts, so the tracker's first read and
            // write already go through the replacements.
            stdin = Console.In;
            stdout = Console.Out;
            Console.SetIn(new EnterReader(enter));
            Console.SetOut(console);
            // Run only returns after Enter, so it needs its own thread while the test plays the
            // sim.
            run = new Thread(delegate() { PenaltyResetTracker.Run(config); });
            run.Start();
            // Called after the thread starts, because the tracker connects to sim.Port and Accept
            // waits for it.
            sim.Accept();
            // Handshake: the sim sends version and race state, then the tracker must ask for the
            // player list (NPL) before the connection list (NCN).
            sim.Send(FakeSim.Version, FakeSim.RaceState);
            Assert.Equal("TINY {\"SubType\":\"NPL\"}", sim.Read());
            Assert.Equal("TINY {\"SubType\":\"NCN\"}", sim.Read());
            // Player names keep their colour codes (^1, ^4); the expected messages and commands
            // below include them.
            sim.Send("RaceTrackConnection {\"ConnectionId\":1,\"Playername\":\"^1Ann\"}",
                "RaceTrackConnection {\"ConnectionId\":2,\"Playername\":\"^4Bob\"}",
                "RaceTrackPlayer {\"PlayerId\":1,\"Playername\":\"^1Ann\"}",
                "RaceTrackPlayer {\"PlayerId\":2,\"Playername\":\"^4Bob\"}");
        }

        private void Stop()
        {
            // Releasing Enter ends the run, and the 5000 ms Join asserts that it really finishes
            // rather than hanging.
            enter.Set();
            Assert.True(run.Join(5000));
            Console.SetIn(stdin);
            Console.SetOut(stdout);
            // Cleared so Dispose does not stop the run a second time.
            run = null;
        }

        public void Dispose()
        {
            // Covers a test that failed before calling Stop, so the console is still restored and
            // the thread released.
            if (run != null)
                Stop();
            sim.Dispose();
            File.Delete(logFile);
        }

        private static string Mtc(string message, int playerId)
        {
            // Every message gets a ^1 prefix. For example, Mtc("Long (15s): 1", 1) gives MTC
            // {"Message":"^1Long (15s): 1","PlayerId":1}.
            return "MTC {\"Message\":\"^1" + message + "\",\"PlayerId\":" + playerId + "}";
        }

        private static string Mst(string message)
        {
            return "MST {\"Message\":\"" + message + "\"}";
        }

        private static string Penalty(int playerId, string penalty, string reason)
        {
            // The tests use reason Admin for the server's reports of penalties given by command,
            // and Speeding for penalties it gave itself.
            return "RaceTrackPlayerPenalty {\"PlayerId\":" + playerId + ",\"NewPenalty\":\"" + penalty + "\",\"Reason\":\"" + reason + "\"}";
        }

        private static string StopFinish(int playerId, int milliseconds)
        {
            // StopTime is in milliseconds. The tests probe the limits with 10000/10001 and
            // 15000/15001.
            return "RaceTrackPlayerPitStopFinish {\"PlayerId\":" + playerId + ",\"StopTime\":" + milliseconds + "}";
        }

        private static string Lap(int playerId)
        {
            // The lap time is fixed; only the lap event itself matters to the tracker.
            return "RaceTrackPlayerLap {\"PlayerId\":" + playerId + ",\"LapTime\":\"00:01:30.5\"}";
        }

        private static string Reset(int playerId)
        {
            return "RaceTrackCarReset {\"PlayerId\":" + playerId + "}";
        }

        private static string Pitlane(int playerId)
        {
            return "RaceTrackPlayerPitlane {\"PlayerId\":" + playerId + ",\"EventType\":\"StopGo\"}";
        }

        private static string Button(int connectionId, int id, int left, int top, int width, int height, string text)
        {
            // Id 0 is the warning banner and id 1 the instruction line, as
            // PitEntryForAStopGoShowsTheInstructions expects.
            return "BTN {\"ConnectionId\":" + connectionId + ",\"Id\":" + id + ",\"Left\":" + left + ",\"Top\":" + top
                + ",\"Width\":" + width + ",\"Height\":" + height + ",\"Color\":\"Dark\",\"Text\":\"" + text + "\"}";
        }

        private static string DeleteButton(int connectionId, int id)
        {
            return "BFN {\"ConnectionId\":" + connectionId + ",\"Id\":" + id + "}";
        }

        /// <summary>What the tracker sends for a lap of the player (on the connection of the same id).</summary>
        private string StatusOnLap(int playerId)
        {
            // The stop's two button deletions mark the end of what the lap sent.
            sim.Send(Lap(playerId), StopFinish(playerId, 0));
            // As the assertions use it, ReadUntil returns the lines read before the marker, each
            // ending in "\n", and consumes the marker. An empty string means the lap sent nothing.
            string status = sim.ReadUntil(DeleteButton(playerId, 0));
            // Reading the second deletion too leaves the next Read at the first line after the lap
            // and stop.
            Assert.Equal(DeleteButton(playerId, 1), sim.Read());
            return status;
        }

        [Fact]
        public void ResetGivesALongStopGoAndEnterEndsTheRun()
        {
            Start();
            sim.Send(Reset(1));

            // A reset is penalised by sending the /p_sg command, then announcing it to both
            // connections.
            Assert.Equal(Mst("/p_sg ^1Ann"), sim.Read());
            Assert.Equal(Mtc("^1Ann:^1 Long Stop-go penalty for resetting car.", 1), sim.Read());
            Assert.Equal(Mtc("^1Ann:^1 Long Stop-go penalty for resetting car.", 2), sim.Read());
            // the server reports the stop-go it was told to give
            sim.Send(Penalty(1, "StopGo", "Admin"));
            // The status follows only once the server confirms the stop-go, not when the command
            // is sent.
            Assert.Equal(Mtc("Penalties to complete:", 1), sim.Read());
            Assert.Equal(Mtc("Long (15s): 1", 1), sim.Read());
            Assert.Equal(Mtc("Penalties to complete:", 1) + "\n" + Mtc("Long (15s): 1", 1) + "\n", StatusOnLap(1));

            Stop();
            // After Enter the tracker closes with TINY CLOSE, and the null read then shows nothing
            // else was sent.
            sim.ReadUntil("TINY {\"SubType\":\"CLOSE\"}");
            Assert.Null(sim.Read());
        }

        [Fact]
        public void PitEntryForAStopGoShowsTheInstructions()
        {
            Start();
            sim.Send(Reset(1), Pitlane(1));
            // Skips the reset's command and announcements, so the next lines are the tracker's
            // replies to the pit-lane event.
            sim.ReadUntil(Mtc("^1Ann:^1 Long Stop-go penalty for resetting car.", 2));

            Assert.Equal(Mtc("Penalties to complete:", 1), sim.Read());
            Assert.Equal(Mtc("Long (15s): 1", 1), sim.Read());
            Assert.Equal(Mtc("You must stop for 15s.", 1), sim.Read());
            Assert.Equal(Button(1, 0, 25, 26, 150, 13, "** DO NOT GO WHEN YOU SEE [FINISHED] APPEAR **"), sim.Read());
            Assert.Equal(Button(1, 1, 50, 65, 100, 10, "You must stop for 15s."), sim.Read());

            // A stop-go the server gives for Speeding counts as a normal 10 s penalty. The
            // ReadUntil skips the status sent on the penalty itself.
            sim.Send(Penalty(2, "StopGo", "Speeding"), Pitlane(2));
            sim.ReadUntil(Mtc("Normal (10s): 1", 2));
            Assert.Equal(Mtc("Penalties to complete:", 2), sim.Read());
            Assert.Equal(Mtc("Normal (10s): 1", 2), sim.Read());
            Assert.Equal(Mtc("You must stop for 10s.", 2), sim.Read());
        }

        [Fact]
        public void StopFinishRemovesTheInstructions()
        {
            // Set before Start, because Run takes the config when it begins.
            config.messageOptions.AnnounceStopTimeToPlayer = true;
            Start();
            sim.Send(StopFinish(2, 16000));

            Assert.Equal(Mtc("You were stopped for: 16000ms.", 2), sim.Read());
            Assert.Equal(DeleteButton(2, 0), sim.Read());
            Assert.Equal(DeleteButton(2, 1), sim.Read());
            Assert.Contains(" -- Pit stop finish: Bob, Duration: 16000", File.ReadAllText(logFile));
        }

        [Fact]
        public void PenaltiesAreCountedAndAServedOneIssuesTheNext()
        {
            Start();
            // With both owed, the status lists the drive-through before the normal stop-go.
            sim.Send(Penalty(2, "StopGo", "Speeding"), Penalty(2, "DriveThrough", "Speeding"));
            sim.ReadUntil(Mtc("Normal (10s): 1", 2));
            Assert.Equal(Mtc("Penalties to complete:", 2), sim.Read());
            Assert.Equal(Mtc("Drive-through: 1", 2), sim.Read());
            Assert.Equal(Mtc("Normal (10s): 1", 2), sim.Read());

            // 10001 ms is over 10 s, so the stop-go is served. Once the server clears it with
            // None, the tracker issues the next owed penalty, the drive-through.
            sim.Send(StopFinish(2, 10001), Penalty(2, "None", "Admin"));
            sim.ReadUntil(DeleteButton(2, 1));
            Assert.Equal(Mst("/p_dt ^4Bob"), sim.Read());

            // The server's DriveThrough, DriveThroughValid, None sequence counts as a served
            // drive-through, leaving nothing owed.
            sim.Send(Penalty(2, "DriveThrough", "Admin"), Penalty(2, "DriveThroughValid", "Admin"), Penalty(2, "None", "Admin"));
            Assert.Equal(Mtc("You don't have any more penalties to complete.", 2), sim.Read());
        }

        [Fact]
        public void StopTooShortKeepsThePenaltyAndIssuesItAgain()
        {
            Start();
            // A stop of exactly 10000 ms does not serve a 10 s penalty. After the server clears
            // the penalty, the tracker gives the stop-go again.
            sim.Send(Penalty(2, "StopGo", "Speeding"), StopFinish(2, 10000), Penalty(2, "None", "Admin"));
            sim.ReadUntil(DeleteButton(2, 1));

            Assert.Equal(Mtc("You didn't stop for long enough.", 2), sim.Read());
            Assert.Equal(Mst("/p_sg ^4Bob"), sim.Read());
        }

        [Fact]
        public void WithBothPenaltiesOwedTheStopLengthDecidesWhichIsServed()
        {
            Start();
            // Two resets and a Speeding stop-go leave both kinds owed, so the instruction offers
            // either length.
            sim.Send(Reset(1), Reset(1), Penalty(1, "StopGo", "Speeding"), Penalty(1, "StopGoValid", "Admin"), Pitlane(1));
            sim.ReadUntil(Mtc("You may stop for either 10s or 15s.", 1));
            Assert.StartsWith("BTN {\"ConnectionId\":1,\"Id\":0,", sim.Read());
            Assert.Equal(Button(1, 1, 50, 65, 100, 10, "You may stop for either 10s or 15s."), sim.Read());

            // A stop over 15000 ms serves a long penalty, and the lap status still lists a normal
            // and a long.
            sim.Send(StopFinish(1, 15001), Penalty(1, "None", "Admin"));
            sim.ReadUntil(Mst("/p_sg ^1Ann"));
            Assert.Contains(Mtc("Normal (10s): 1", 1) + "\n" + Mtc("Long (15s): 1", 1), StatusOnLap(1));

            // A stop of 15000 ms is too short for a long one but over 10000 ms, so it serves the
            // normal one and leaves Long (15s): 1.
            sim.Send(StopFinish(1, 15000), Penalty(1, "None", "Admin"));
            sim.ReadUntil(Mst("/p_sg ^1Ann"));
            Assert.Equal(Mtc("Penalties to complete:", 1) + "\n" + Mtc("Long (15s): 1", 1) + "\n", StatusOnLap(1));

            // With only a long penalty left, 10001 ms serves nothing, and the stop-go is given
            // again.
            sim.Send(StopFinish(1, 10001), Penalty(1, "None", "Admin"));
            sim.ReadUntil(DeleteButton(1, 1));
            Assert.Equal(Mtc("You didn't stop for long enough.", 1), sim.Read());
            Assert.Equal(Mst("/p_sg ^1Ann"), sim.Read());

            sim.Send(StopFinish(1, 15001), Penalty(1, "None", "Admin"));
            sim.ReadUntil(DeleteButton(1, 1));
            Assert.Equal(Mtc("You don't have any more penalties to complete.", 1), sim.Read());
        }

        [Fact]
        public void JoinsLeavesRenamesAndTakeoversFollowTheDrivers()
        {
            Start();
            // The rename event spells its keys ConnectionID and PlayerName. The new name is used
            // in the command and the announcements.
            sim.Send("RaceTrackPlayerRename {\"ConnectionID\":2,\"PlayerName\":\"^4{Bob}\"}", Reset(2));
            Assert.Equal(Mst("/p_sg ^4{Bob}"), sim.Read());
            Assert.Equal(Mtc("^4{Bob}:^1 Long Stop-go penalty for resetting car.", 1), sim.Read());
            Assert.Equal(Mtc("^4{Bob}:^1 Long Stop-go penalty for resetting car.", 2), sim.Read());
            Assert.Equal(Mtc("Penalties to complete:", 2) + "\n" + Mtc("Long (15s): 1", 2) + "\n", StatusOnLap(2));

            // The takeover moves player 2 to connection 3, so later commands name Cid, and the
            // buttons go to connection 3.
            sim.Send("RaceTrackConnection {\"ConnectionId\":3,\"Playername\":\"^3Cid\"}",
                "RaceTrackCarTakeover {\"PlayerId\":2,\"OldConnectionId\":2,\"NewConnectionId\":3}");
            sim.ReadUntil(Mtc("Penalties to complete:", 2));
            // After Ann's player and connection leave, the announcement's first recipient is
            // connection 2.
            sim.Send("RaceTrackPlayerLeave {\"PlayerId\":1}", "RaceTrackConnectionLeave {\"ConnectionId\":1}", Reset(2));
            sim.ReadUntil(Mst("/p_sg ^3Cid"));
            Assert.Equal(Mtc("^3Cid:^1 Long Stop-go penalty for resetting car.", 2), sim.Read());

            sim.Send(Pitlane(2));
            sim.ReadUntil(Mtc("You must stop for 15s.", 2));
            Assert.StartsWith("BTN {\"ConnectionId\":3,", sim.Read());
            string log = File.ReadAllText(logFile);
            Assert.Contains("Connection joined: Ann", log);
            Assert.Contains("Player joined: Bob", log);
            Assert.Contains("Connection renamed: Bob -> {Bob}", log);
            Assert.Contains("Car takeover: {Bob} -> Cid", log);
            Assert.Contains("Player left: Ann", log);
            Assert.Contains("Connection left: Ann", log);
        }

        [Fact]
        public void RaceStartClearsPenaltiesAndInstructions()
        {
            Start();
            // The race start deletes both buttons on every connection and clears what is owed, so
            // Ann's lap then sends no status.
            sim.Send(Reset(1), "RaceTrackRaceStart {}");
            sim.ReadUntil(Mtc("^1Ann:^1 Long Stop-go penalty for resetting car.", 2));

            Assert.Equal(DeleteButton(1, 0), sim.Read());
            Assert.Equal(DeleteButton(1, 1), sim.Read());
            Assert.Equal(DeleteButton(2, 0), sim.Read());
            Assert.Equal(DeleteButton(2, 1), sim.Read());
            Assert.Equal("", StatusOnLap(1));
            Assert.Contains("*** New race starting.", File.ReadAllText(logFile));
        }

        [Fact]
        public void LapStatusIsSentOnlyWhileSomethingIsOwed()
        {
            // Bob's lap repeats his status, while Ann owes nothing and her lap sends nothing.
            Start();
            sim.Send(Penalty(2, "DriveThrough", "Speeding"));
            sim.ReadUntil(Mtc("Drive-through: 1", 2));

            Assert.Equal(Mtc("Penalties to complete:", 2) + "\n" + Mtc("Drive-through: 1", 2) + "\n", StatusOnLap(2));
            Assert.Equal("", StatusOnLap(1));
        }

        [Fact]
        public void LogLeavesOutColourCodes()
        {
            Start();
            sim.Send(Reset(1));
            sim.ReadUntil(Mtc("^1Ann:^1 Long Stop-go penalty for resetting car.", 2));

            string log = File.ReadAllText(logFile);
            // The log writes names and messages without their ^ colour codes, and every log line
            // also appears on the console.
            Assert.Contains(" -- Player reset: Ann" + Environment.NewLine, log);
            Assert.Contains(" --   ==> ALL: \"Ann: Long Stop-go penalty for resetting car.\"", log);
            Assert.DoesNotContain("^", log);
            foreach (string line in File.ReadAllLines(logFile))
                Assert.Contains(line, console.ToString());
        }

        [Fact]
        public void ShippedConfigurationIsTheDefaultsAndMissingSectionsKeepThem()
        {
            // A relative path, so the shipped PenaltyResetTracker.xml must be in the working
            // directory.
            ConfigurationOptions shipped = ConfigurationOptions.Deserialize("PenaltyReset.xml");
            Assert.Equal("127.0.0.1", shipped.connectionOptions.HostAddress);
            Assert.Equal(29999, shipped.connectionOptions.Port);
            Assert.Equal(15, shipped.penaltyOptions.PenaltyDurationInSeconds);
            Assert.Equal("log.txt", shipped.loggingOptions.LogFileName);

            // A file with only penaltyOptions still yields the defaults for the other sections,
            // such as MessageColour ^1.
            File.WriteAllText(logFile, "<ConfigurationOptions><penaltyOptions><PenaltyDurationInSeconds>20</PenaltyDurationInSeconds></penaltyOptions></ConfigurationOptions>");
            ConfigurationOptions partial = ConfigurationOptions.Deserialize(logFile);
            Assert.Equal(20, partial.penaltyOptions.PenaltyDurationInSeconds);
            Assert.Equal("^1", partial.messageOptions.MessageColour);
        }

        private Exception FailedRun(params string[] greeting)
        {
            // Task.Run wraps the tracker's exception in an AggregateException from Wait, so the
            // inner exception is returned.
            Task run = Task.Run(delegate() { PenaltyResetTracker.Run(config); });
            sim.Accept();
            sim.Send(greeting);
            return Assert.ThrowsAny<AggregateException>(delegate() { run.Wait(); }).InnerException;
        }

        [Fact]
        public void ConnectingFailsWithoutASimOrItsVersionOrState()
        {
            // Race state without a version fails with NoVersion, and two versions without a state
            // fail with NoInitialState.
            Assert.IsType<InSimHandlerException.NoVersion>(FailedRun(FakeSim.RaceState));
            Assert.IsType<InSimHandlerException.NoInitialState>(FailedRun(FakeSim.Version, FakeSim.Version));

            // Port 0 lets the system pick a free port. Stopping the listener leaves that port with
            // nothing listening, so the connection fails. Run is called directly here, so its
            // exception is not wrapped.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            config.connectionOptions.Port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            Assert.Throws<InSimHandlerException.ConnectionFailed>(delegate() { PenaltyResetTracker.Run(config); });
        }
    }
}
