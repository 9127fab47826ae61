using System;
using Ixnetro.LgLcdFramework;

namespace Live_for_G15 {
    /// <summary>
    /// The race around the viewed driver: place and laps, the cars ahead and behind with their
    /// gaps, and the driver's last and best lap.
    /// </summary>
    class ScreenMainLCDManager : ScreenBaseClass {
        private LcdText position;
        private LcdText laps;
        private LcdText ahead;
        private LcdText behind;
        private LcdText times;

        public void initialize(LFGBean bean) {
            this.Clear();
            position = addText(0, 0, 80, 10, "Pos -/-", true);
            laps = addText(80, 0, 80, 10, "Lap -", true);
            ahead = addText(0, 11, 160, 9, "", false);
            behind = addText(0, 20, 160, 9, "", false);
            times = addText(0, 32, 160, 9, "", false);
        }

        public override void refresh(LFGBean bean) {
            if (bean.Mode is NoRace) return;

            TrackPlayer local = bean.Mode.getDriverByPlayerId(bean.CurrentLFSState.ViewedPlayerId) as TrackPlayer;
            if (local == null)
                return;

            int localPos = bean.Mode.getPositionByDriver(local);
            position.Text = "Pos " + localPos + "/" + bean.CurrentLFSState.NumberOfPlayers;
            laps.Text = "Lap " + local.LapsDone;
            ahead.Text = renderNeighbour(bean.Mode.getDriverAtPosition(localPos - 1) as TrackPlayer, local);
            behind.Text = renderNeighbour(bean.Mode.getDriverAtPosition(localPos + 1) as TrackPlayer, local);
            times.Text = "Last " + formatLapTime(local.LastLap[3]) + "  Best " + formatLapTime(local.BestLap[3]);
        }

        private String renderNeighbour(TrackPlayer other, TrackPlayer local) {
            if (other == null)
                return "";
            return formatRaceGap(other, local) + " " + LFGLcdOutput.stripLFScodes(other.info.Playername);
        }

        /// <summary>
        /// The other car's time less the viewed car's at the last tenth node that the rear one of the
        /// two has passed, so a car ahead shows a negative gap; the placeholder until both have a time
        /// there.
        /// </summary>
        private String formatRaceGap(TrackPlayer other, TrackPlayer local) {
            TrackPlayer rear = other.CompareTo(local) > 0 ? other : local;
            int node = rear.node - rear.node % 10;
            if (other.hasNodeTime(rear.lap, node) && local.hasNodeTime(rear.lap, node))
                return formatGapTime(other.getNodeTime(rear.lap, node) - local.getNodeTime(rear.lap, node));
            return "+--.--";
        }
    }
}
