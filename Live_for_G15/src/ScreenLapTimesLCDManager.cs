using System;
using Ixnetro.LgLcdFramework;

namespace Live_for_G15 {
    /// <summary>
    /// The viewed driver's splits and lap time for the last, the best and the best possible lap.
    /// </summary>
    class ScreenLapTimesLCDManager : ScreenBaseClass {
        private static readonly String[] ROWS = { "L", "B", "P" };
        private static readonly String[] COLUMNS = { "Split 1", "Split 2", "Split 3", "Lap" };
        private LcdText[,] times = new LcdText[3, 4];

        public void initialize(LFGBean bean) {
            this.Clear();
            for (int column = 0; column < 4; column++) {
                addText(10 + column * 37, 0, 37, 10, COLUMNS[column], true);
            }
            for (int row = 0; row < 3; row++) {
                addText(0, 11 + row * 10, 10, 10, ROWS[row], false);
                for (int column = 0; column < 4; column++) {
                    times[row, column] = addText(10 + column * 37, 11 + row * 10, 37, 10, formatLapTime(TimeSpan.Zero), false);
                }
            }
        }

        public override void refresh(LFGBean bean) {
            if (bean.Mode is NoRace) return;

            Driver local = bean.Mode.getDriverByPlayerId(bean.CurrentLFSState.ViewedPlayerId);
            if (local == null)
                return;

            // The best possible lap holds the best time of each sector; summed up, its columns
            // are times from the lap start like those of the other rows.
            TimeSpan[] possible = new TimeSpan[4];
            TimeSpan sum = TimeSpan.Zero;
            for (int column = 0; column < 4; column++) {
                sum += local.BestPossibleLap[column];
                possible[column] = sum;
            }

            renderTimes(0, local.LastLap);
            renderTimes(1, local.BestLap);
            renderTimes(2, possible);
        }

        private void renderTimes(int row, TimeSpan[] lap) {
            for (int column = 0; column < 4; column++) {
                times[row, column].Text = formatLapTime(lap[column]);
            }
        }
    }
}
