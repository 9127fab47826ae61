/*
 * Tests the Live for G15 program through LfgProgram, pairing it with a fake sim and typed soft
 * buttons. Send feeds the sim's lines ("Name {json}"), Press types a soft button, and Poll lets
 * the program act on what arrived. Sim.Read returns the next line the program sent back, and Texts
 * joins a screen's texts with |. The builders at the top make those sim lines, and State lines
 * choose the race mode. The last tests call the mode, driver and Fuel classes directly with worked
 * cases. xUnit makes a new instance for each test and disposes its LfgProgram afterwards.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using FullMotion.LiveForSpeed.InSim;
using FullMotion.LiveForSpeed.InSim.Events;
using Ixnetro.LgLcdFramework;
using Live_for_G15;
using Xunit;

namespace Tests
{
    public class LiveforG15Tests : IDisposable
    {
        /// <summary>
        /// A race of 10 laps with player 1 viewed among 3 players; shared by most race tests.
        /// </summary>
        private static readonly string RaceState = SimState("Race", "Laps", 10, 1, 3);
        private readonly LfgProgram lfg = new LfgProgram();

        public void Dispose()
        {
            lfg.Dispose();
        }

        private static string SimState(string raceState, string lapType, int laps, int viewed, int players)
        {
            // RaceLaps carries a type (Laps, Time or None) and a value; the mode tests show that
            // None with a Race state counts as practice.
            return "State {\"RaceState\":\"" + raceState + "\",\"RaceLaps\":{\"Type\":\"" + lapType + "\",\"Value\":" + laps
                + "},\"ViewedPlayerId\":" + viewed + ",\"NumberOfPlayers\":" + players + "}";
        }

        private static string Player(int id, string name)
        {
            return "RaceTrackPlayer {\"PlayerId\":" + id + ",\"Playername\":\"" + name + "\"}";
        }

        private static string Node(int id, int lap, int node)
        {
            return "RaceTrackNodeLap {\"PlayerId\":" + id + ",\"Lap\":" + lap + ",\"Node\":" + node + ",\"Position\":1}";
        }

        private static string Lap(int id, string time)
        {
            return "RaceTrackPlayerLap {\"PlayerId\":" + id + ",\"LapTime\":\"" + time + "\"}";
        }

        private static string Split(int id, int split, string time)
        {
            return "RaceTrackPlayerSplitTime {\"PlayerId\":" + id + ",\"Split\":" + split + ",\"TotalTime\":\"" + time + "\"}";
        }

        private static string Gauge(double fuel)
        {
            return "OutGauge {\"Fuel\":" + fuel.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}";
        }

        /// <summary>
        /// Connects with the race State, then has players 1 to 3 join. The ^ prefixes do not appear
        /// on the screens, where the names show as Ann, Bob and Cid.
        /// </summary>
        private void RaceWithThreePlayers()
        {
            lfg.ConnectTo(RaceState);
            lfg.Send(RaceState, Player(1, "^1Ann"), Player(2, "^4Bob"), Player(3, "^3Cid"));
        }

        [Fact]
        public void ConnectButtonConnectsAndDisconnects()
        {
            // Before any connection, the logo screen is active.
            Assert.Same(lfg.Output.ScreenLogo, lfg.Output.ActiveScreen);

            lfg.ConnectTo(RaceState);

            Assert.IsType<Race>(lfg.Bean.Mode);
            Assert.Same(lfg.Output.ScreenMain, lfg.Output.ActiveScreen);
            // On connecting, the program asks for the player list and then starts OutGauge at
            // interval 5, in that order.
            Assert.Equal("TINY {\"SubType\":\"NPL\"}", lfg.Sim.Read());
            Assert.Equal("SSG {\"Interval\":5}", lfg.Sim.Read());

            // Button 3 toggles the connection. Here it closes it: TINY CLOSE is sent, the mode
            // returns to NoRace and the logo is shown again.
            lfg.Press(3);
            lfg.Poll();
            Assert.Equal("TINY {\"SubType\":\"CLOSE\"}", lfg.Sim.Read());
            Assert.False(lfg.Bean.IsInSimConnected);
            Assert.IsType<NoRace>(lfg.Bean.Mode);
            Assert.Same(lfg.Output.ScreenLogo, lfg.Output.ActiveScreen);
        }

        [Fact]
        public void FailedConnectsAreReportedOnTheInitScreen()
        {
            // The init screen has five lines joined with |: the message fills two and the other
            // three are empty.
            string error = "ERROR connecting to insim|try again|||";
            lfg.Output.writeInitMessage("");
            // Each case fails at a different step of Initialize: the first line is not a Version,
            // the second line is not a State, and no sim is listening. All three give the same
            // two-line message.
            lfg.Connect(RaceState);
            Assert.Equal(error, LfgProgram.Texts(lfg.Output.ScreenInit));

            lfg.Output.writeInitMessage("");
            lfg.Connect(FakeSim.Version, FakeSim.Version);
            Assert.Equal(error, LfgProgram.Texts(lfg.Output.ScreenInit));

            lfg.Output.writeInitMessage("");
            lfg.Sim.Dispose();
            lfg.Press(3);
            lfg.Poll();
            Assert.Equal(error, LfgProgram.Texts(lfg.Output.ScreenInit));
            Assert.False(lfg.Bean.IsInSimConnected);
        }

        [Fact]
        public void ModeFollowsTheSimsState()
        {
            // Qualifying maps to Quali, which opens on the gauge screen.
            lfg.ConnectTo(SimState("Qualifying", "None", 0, 1, 3));
            Assert.IsType<Quali>(lfg.Bean.Mode);
            Assert.Same(lfg.Output.ScreenGauge, lfg.Output.ActiveScreen);

            // A Race state with no lap count (None) is treated as practice; a Time or Laps count
            // makes it a race.
            lfg.Send(SimState("Race", "None", 0, 1, 3));
            lfg.Poll();
            Assert.IsType<Practice>(lfg.Bean.Mode);

            lfg.Send(SimState("Race", "Time", 1, 1, 3));
            lfg.Poll();
            Assert.IsType<Race>(lfg.Bean.Mode);
            Assert.Same(lfg.Output.ScreenMain, lfg.Output.ActiveScreen);

            lfg.Send(SimState("NoRace", "None", 0, 1, 3));
            lfg.Poll();
            Assert.IsType<NoRace>(lfg.Bean.Mode);
            Assert.Same(lfg.Output.ScreenLogo, lfg.Output.ActiveScreen);

            // After the hang-up, the handler's reader thread disconnects. The loop waits up to 250
            // × 20 ms = 5 s for that before polling, so the program sees the closed state and
            // clears LastMode.
            lfg.Sim.Hangup();
            for (int i = 0; i < 250 && lfg.Handler.State == InSimHandler.HandlerState.Connected; i++)
                Thread.Sleep(20);
            lfg.Poll();
            Assert.False(lfg.Bean.IsInSimConnected);
            Assert.Null(lfg.Bean.LastMode);
        }

        /// <summary>
        /// Sets the mode, lets the output pick its first screen, then presses button 1 once per
        /// screen. After the last press, the cycle must be back at the first screen.
        /// </summary>
        private void AssertViewCycle(Mode mode, params LcdManager[] screens)
        {
            lfg.Bean.Mode = mode;
            lfg.Output.choseActiveScreen();
            foreach (LcdManager screen in screens)
            {
                Assert.Same(screen, lfg.Output.ActiveScreen);
                lfg.Press(1);
            }
            Assert.Same(screens[0], lfg.Output.ActiveScreen);
        }

        [Fact]
        public void ViewButtonCyclesTheScreensOfEachMode()
        {
            LFGLcdOutput output = lfg.Output;
            AssertViewCycle(new NoRace(), output.ScreenLogo, output.ScreenInit);
            AssertViewCycle(new Race(), output.ScreenMain, output.ScreenGauge, output.ScreenLapTimes);
            AssertViewCycle(new Quali(), output.ScreenGauge, output.ScreenTimes);
            AssertViewCycle(new Practice(), output.ScreenGauge);
        }

        [Fact]
        public void MainScreenShowsPlaceLapsAndTheCarsAroundWithTheirGaps()
        {
            RaceWithThreePlayers();
            lfg.Poll();
            // Before any node or lap line, Ann is first of three, the one car shown is Bob, and
            // the gap and both lap times show dashes.
            Assert.Equal("Pos 1/3|Lap 0||+--.-- Bob|Last -:--.--  Best -:--.--", LfgProgram.Texts(lfg.Output.ScreenMain));

            // Times are taken at every tenth node, so Ann passes node 10 0.3 s after Bob and before Cid.
            lfg.Send(RaceState, Node(2, 1, 10));
            Thread.Sleep(300);
            lfg.Send(RaceState, Node(1, 1, 10), Node(2, 1, 12));
            Thread.Sleep(300);
            lfg.Send(RaceState, Node(3, 1, 10), Node(1, 1, 11), Lap(1, "00:01:30.50"));
            lfg.Poll();
            // Ann is second: about 0.3 s behind Bob, shown negative, and about 0.3 s ahead of Cid.
            // The [2-9] range allows for timing slack in the sleeps. Last and Best both show her
            // only lap.
            Assert.Matches(@"^Pos 2/3\|Lap 1\|-00\.[2-9]\d Bob\|\+00\.[2-9]\d Cid\|Last 1:30\.50  Best 1:30\.50$", LfgProgram.Texts(lfg.Output.ScreenMain));
        }

        [Fact]
        public void GaugeShowsFuelLapsLeftRefuelAndTheAlert()
        {
            RaceWithThreePlayers();
            lfg.Press(1);
            lfg.Send(RaceState, Gauge(0.5), Lap(1, "00:01:30"), Lap(2, "00:01:30"));
            lfg.Poll();
            // After one lap with no fuel drop measured yet, laps left and refuel show dashes.
            Assert.Equal("Fuel 50%|Laps left --|Refuel --%", LfgProgram.Texts(lfg.Output.ScreenGauge));

            lfg.Send(RaceState, Gauge(0.4375), Lap(1, "00:01:30"));
            lfg.Poll();
            // Fuel fell from 0.5 to 0.4375, so 0.0625 a lap, and 0.4375 / 0.0625 = 7 laps are
            // left. The 8 laps to go need 0.5. Less the 0.4375 in the tank, that is 6.25%, rounded
            // up to 7, plus one = 8%.
            Assert.Equal("Fuel 44%|Laps left 7|Refuel 8%", LfgProgram.Texts(lfg.Output.ScreenGauge));

            lfg.Send(RaceState, Gauge(0.0625), Lap(1, "00:01:30"));
            lfg.Poll();
            // A drop to 0.0625 leaves less than a lap of fuel, so laps left is 0. The refuel
            // amount tops out at 100%, and the alert line is added as a fourth line.
            Assert.Equal("Fuel 6%|Laps left 0|Refuel 100%|FUEL ALERT", LfgProgram.Texts(lfg.Output.ScreenGauge));
        }

        [Fact]
        public void QualiTableShowsFourPlacesAroundTheViewedDriver()
        {
            lfg.ConnectTo(SimState("Qualifying", "None", 0, 2, 6));
            string[] names = { "Ann", "Bob", "Cid", "Dan", "Eve", "Fay" };
            // Players join from 6 down to 1, so the table order comes from lap times, not join
            // order. Player n laps in 1:3(n-1).00, so Ann is fastest.
            for (int id = 6; id >= 1; id--)
                lfg.Send(SimState("Qualifying", "None", 0, 2, 6), Player(id, names[id - 1]), Lap(id, "00:01:3" + (id - 1) + ".00"));
            lfg.Press(1);
            lfg.Poll();
            // The viewed driver's place is shown as >> among places 1 to 4. Gaps are measured to
            // Bob's best lap, so Ann is -01.00 and Bob +00.00.
            Assert.Equal("Lap|Gap|Driver|2|01|>>|03|04||1:30.00 -01.00 Ann|1:31.00 +00.00 Bob|1:32.00 +01.00 Cid|1:33.00 +02.00 Dan",
                LfgProgram.Texts(lfg.Output.ScreenTimes));

            lfg.Send(SimState("Qualifying", "None", 0, 4, 6));
            lfg.Poll();
            // Viewing place 4 moves the window to places 2 to 5, with >> at 4.
            Assert.StartsWith("Lap|Gap|Driver|4|02|03|>>|05||1:31.00 -02.00 Bob|", LfgProgram.Texts(lfg.Output.ScreenTimes));

            lfg.Send(SimState("Qualifying", "None", 0, 6, 6));
            lfg.Poll();
            // At the last place, the window stops at the end of the field: places 3 to 6.
            Assert.EndsWith("|6|03|04|05|>>||1:32.00 -03.00 Cid|1:33.00 -02.00 Dan|1:34.00 -01.00 Eve|1:35.00 +00.00 Fay",
                LfgProgram.Texts(lfg.Output.ScreenTimes));
        }

        [Fact]
        public void LapTimesShowLastBestAndBestPossibleLap()
        {
            RaceWithThreePlayers();
            lfg.Press(1);
            lfg.Press(1);
            // Ann's first lap gives splits of 30, 60 and 90 s and a 2:00 lap; her second gives 29,
            // 61 and 89 s and 2:01. L is the last lap and B the best lap with its splits. P sums
            // the best of each sector: 29, then 29+30 = 59, then 59+28 = 87, then 87+30 = 1:57.
            lfg.Send(RaceState, Split(1, 1, "00:00:30"), Split(1, 2, "00:01:00"), Split(1, 3, "00:01:30"), Lap(1, "00:02:00"),
                Split(1, 1, "00:00:29"), Split(1, 2, "00:01:01"), Split(1, 3, "00:01:29"), Lap(1, "00:02:01"));
            lfg.Poll();

            Assert.Equal("Split 1|Split 2|Split 3|Lap|L|0:29.00|1:01.00|1:29.00|2:01.00|B|0:30.00|1:00.00|1:30.00|2:00.00"
                + "|P|0:29.00|0:59.00|1:27.00|1:57.00", LfgProgram.Texts(lfg.Output.ScreenLapTimes));
        }

        [Fact]
        public void InitScreenKeepsItsLastFiveLines()
        {
            // Text is split at newlines, a trailing newline adds no empty line, and only the last
            // five lines are kept, so one is dropped when there are six.
            lfg.Output.writeInitMessage("one\ntwo\n");
            lfg.Output.appendInitMessage("three\nfour\nfive\nsix\n");
            Assert.Equal("two|three|four|five|six", LfgProgram.Texts(lfg.Output.ScreenInit));

            // Text without a final newline still becomes a line of its own, pushing three to the
            // top.
            lfg.Output.appendInitMessage("seven");
            Assert.Equal("three|four|five|six|seven", LfgProgram.Texts(lfg.Output.ScreenInit));
        }

        [Fact]
        public void RaceStartAsksForAReset()
        {
            RaceWithThreePlayers();
            // Skips what was sent on connecting, so the next Read sees only what the reset sends.
            lfg.Sim.ReadUntil("SSG {\"Interval\":5}");
            lfg.Send(RaceState, Gauge(0.5), "RaceTrackRaceStart {}");
            // The race start only raises RequestReset. The reset itself runs at Poll: it clears
            // the flag, sets the fuel back to 1 and asks for the player list again.
            Assert.True(lfg.Bean.RequestReset);

            lfg.Poll();

            Assert.False(lfg.Bean.RequestReset);
            Assert.Equal(1F, lfg.Bean.Fuel.Currentfuel);
            Assert.Equal("TINY {\"SubType\":\"NPL\"}", lfg.Sim.Read());
        }

        [Fact]
        public void FuelConsumptionCountsOnlyLapsWhereFuelDropped()
        {
            Fuel fuel = new Fuel();
            // With no consumption measured yet, getLapsLeft returns -1.
            Assert.Equal(-1, fuel.getLapsLeft());
            // Fuel drops by 0.125 twice. The rise from 0.375 to 0.75 is a refuel and is not
            // counted. The average therefore stays 0.125, and 0.625 / 0.125 = 5 laps are left.
            foreach (float level in new[] { 0.5F, 0.375F, 0.75F, 0.625F })
            {
                fuel.Currentfuel = level;
                fuel.calculateFuelConsumption();
            }

            Assert.Equal(0.125F, fuel.Fuelconsumption);
            Assert.Equal(0.125F, fuel.getAverageFuelConsumption());
            Assert.Equal(5, fuel.getLapsLeft());
        }

        /// <summary>
        /// Two readings, so the consumption is from minus to over a single lap.
        /// </summary>
        private static Fuel Used(float from, float to)
        {
            Fuel fuel = new Fuel();
            fuel.Currentfuel = from;
            fuel.calculateFuelConsumption();
            fuel.Currentfuel = to;
            fuel.calculateFuelConsumption();
            return fuel;
        }

        /// <summary>
        /// A State holding only the race length, which calculateFuelAlert reads from RaceLaps.
        /// </summary>
        private static State Length(LapInfoType type, int value)
        {
            return new State { RaceLaps = new LapInfo { Type = type, Value = value } };
        }

        [Fact]
        public void RefuelCoversTheLapsToGoAndTheAlertWhetherFuelRunsShort()
        {
            // 1/32 a lap, 15/32 left: each case needs the fuel of its laps to go after this one, less
            // what is left then, in percent rounded up, plus one.
            Fuel fuel = Used(0.5F, 0.46875F);
            fuel.calculateFuelAlert(new Race(), Length(LapInfoType.Laps, 20), 2, DateTime.Now);
            Assert.Equal(11F, fuel.RefuelAmount);
            Assert.False(fuel.Fuelalert);

            // 101 laps means 110: 20 to go
            fuel.calculateFuelAlert(new Race(), Length(LapInfoType.Laps, 101), 90, DateTime.Now);
            Assert.Equal(17F, fuel.RefuelAmount);

            // 10 laps in 21 minutes of an hour's race: 18 more and the lap in progress
            fuel.calculateFuelAlert(new Race(), Length(LapInfoType.Time, 1), 10, DateTime.Now.AddMinutes(-21));
            Assert.Equal(14F, fuel.RefuelAmount);

            // Now 0.4375 a lap is used with 0.0625 left. At lap 2 of 20 the laps to go need far
            // more than a full tank, so the refuel is capped at 100 and the alert is on. At lap 19
            // of 20 the alert is off.
            fuel = Used(0.5F, 0.0625F);
            fuel.calculateFuelAlert(new Race(), Length(LapInfoType.Laps, 20), 2, DateTime.Now);
            Assert.True(fuel.Fuelalert);
            Assert.Equal(100F, fuel.RefuelAmount);
            fuel.calculateFuelAlert(new Race(), Length(LapInfoType.Laps, 20), 19, DateTime.Now);
            Assert.False(fuel.Fuelalert);

            fuel = Used(0.5F, 0.0625F);
            // In qualifying no race length applies, so the refuel is just the added one percent,
            // while the alert still comes on.
            fuel.calculateFuelAlert(new Quali(), Length(LapInfoType.None, 0), 2, DateTime.Now);
            Assert.True(fuel.Fuelalert);
            Assert.Equal(1F, fuel.RefuelAmount);
        }

        private static RaceTrackPlayer Joined(byte id)
        {
            return new RaceTrackPlayer { PlayerId = id, Playername = "P" + id };
        }

        [Fact]
        public void QualiOrdersByBestLapWithDriversWithoutALapLast()
        {
            Quali quali = new Quali();
            for (byte id = 1; id <= 3; id++)
                quali.addPlayer(Joined(id));
            quali.addLap(new RaceTrackPlayerLap { PlayerId = 2, LapTime = TimeSpan.FromSeconds(91) });
            quali.addLap(new RaceTrackPlayerLap { PlayerId = 3, LapTime = TimeSpan.FromSeconds(90) });
            quali.addLap(new RaceTrackPlayerLap { PlayerId = 3, LapTime = TimeSpan.FromSeconds(92) });

            // Player 3's best of 90 and 92 s is 90, which beats player 2's 91. Player 1 has no lap
            // and comes last. Positions start at 1, and past the last driver the answer is null.
            Assert.Equal(3, quali.getDriverAtPosition(1).info.PlayerId);
            Assert.Equal(2, quali.getDriverAtPosition(2).info.PlayerId);
            Assert.Equal(1, quali.getDriverAtPosition(3).info.PlayerId);
            Assert.Null(quali.getDriverAtPosition(4));
        }

        private static RaceTrackPlayerSplitTime SplitAt(int split, int seconds)
        {
            return new RaceTrackPlayerSplitTime { PlayerId = 1, Split = split, TotalTime = TimeSpan.FromSeconds(seconds) };
        }

        [Fact]
        public void QualiDriverKeepsTheSplitsOfItsBestFinishedLap()
        {
            Quali quali = new Quali();
            quali.addPlayer(Joined(1));
            // The driver is fetched once, and later splits change this same object.
            QualiDriver driver = (QualiDriver)quali.getDriverAtPosition(1);
            quali.addSplit(SplitAt(1, 30));
            quali.addSplit(SplitAt(2, 60));
            quali.addLap(new RaceTrackPlayerLap { PlayerId = 1, LapTime = TimeSpan.FromSeconds(90) });
            quali.addSplit(SplitAt(1, 31));
            // A split after a finished lap starts the next lap; it does not change the kept 90 s
            // lap.
            Assert.Equal(TimeSpan.FromSeconds(90), driver.Lap);

            // that lap is abandoned after split 2
            quali.addSplit(SplitAt(2, 62));
            quali.addSplit(SplitAt(1, 29));

            // Only a finished lap can replace the kept splits. The faster 29 s first split belongs
            // to a lap not yet finished, so 30 and 60 stay.
            Assert.Equal(TimeSpan.FromSeconds(90), driver.Lap);
            Assert.Equal(TimeSpan.FromSeconds(30), driver.Split1);
            Assert.Equal(TimeSpan.FromSeconds(60), driver.Split2);
        }

        [Fact]
        public void RaceOrdersByLapThenNode()
        {
            Race race = new Race();
            for (byte id = 1; id <= 3; id++)
                race.addPlayer(Joined(id));
            race.addNodes(new RaceTrackNodeLap { PlayerId = 1, Lap = 1, Node = 50 });
            race.addNodes(new RaceTrackNodeLap { PlayerId = 2, Lap = 2, Node = 10 });
            race.addNodes(new RaceTrackNodeLap { PlayerId = 3, Lap = 1, Node = 60 });

            // The lap count decides first: player 2 on lap 2 leads despite node 10. On lap 1, node
            // 60 beats node 50.
            Assert.Equal(2, race.getDriverAtPosition(1).info.PlayerId);
            Assert.Equal(3, race.getDriverAtPosition(2).info.PlayerId);
            Assert.Equal(1, race.getDriverAtPosition(3).info.PlayerId);
        }
    }
}
