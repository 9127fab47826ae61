/*
 * Draws a qualifying leaderboard on an LCD: a header row, a column of position labels, and four
 * rows showing best lap, gap to the viewed driver and name. initialize must run first; it clears
 * the screen and creates the label and row objects that refresh later updates in place. refresh
 * picks a window of four positions around the viewed player from the race mode, labels each row
 * and fills it through renderQualiTimes.
 */
using FullMotion.LiveForSpeed.InSim.Events;
using log4net;
using Ixnetro.LgLcdFramework;
using System;
using System.Drawing;

namespace Live_for_G15 {
    class ScreenQualiTimesLCDManager : ScreenBaseClass {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private LcdText[] lines = new LcdText[4];
        /// <summary>
        /// A row with no driver: lap, gap and name, separated by single spaces.
        /// </summary>
        private const String emptyLine = "-:--.-- x--.-- -------------";
        /// <summary>
        /// Text for the five position labels: slot 0 sits in the header row and shows the viewed
        /// player's position, and slots 1 to 4 label the four rows.
        /// </summary>
        private String[] column = { "    ", "XX", "XX", "XX", "XX" };
        private LcdText[] positions = new LcdText[5];
        public void initialize(LFGBean bean) {
            // Clearing first means a second call to initialize rebuilds the screen instead of
            // stacking a second set of elements.
            this.Clear();
            LcdText tmpText = new LcdText();
            tmpText.Initialise();
            tmpText.Origin = new Point(14, 0);
            tmpText.Transparent = false;
            tmpText.Size = new Size(200, 8);
            tmpText.Text = "Lap";
            tmpText.Font = new System.Drawing.Font("6px2bus", 6);
            tmpText.TextFormat.FormatFlags = System.Drawing.StringFormatFlags.NoWrap;
            tmpText.Inverted = true;
            this.Add(tmpText);

            tmpText = new LcdText();
            tmpText.Initialise();
            tmpText.Origin = new Point(53, 0);
            tmpText.Transparent = false;
            tmpText.Size = new Size(200, 8);
            tmpText.Text = "Gap";
            tmpText.Font = new System.Drawing.Font("6px2bus", 6);
            tmpText.TextFormat.FormatFlags = System.Drawing.StringFormatFlags.NoWrap;
            tmpText.Inverted = true;
            this.Add(tmpText);

            tmpText = new LcdText();
            tmpText.Initialise();
            tmpText.Origin = new Point(87, 0);
            tmpText.Transparent = false;
            tmpText.Size = new Size(200, 8);
            tmpText.Text = "Driver";
            tmpText.Font = new System.Drawing.Font("6px2bus", 6);
            tmpText.TextFormat.FormatFlags = System.Drawing.StringFormatFlags.NoWrap;
            tmpText.Inverted = true;
            this.Add(tmpText);

            // Draws the position column from the current labels; refresh shows the new ones.
            for (int i=0; i<5; i++) {
                tmpText = new LcdText();
                tmpText.Initialise();
                tmpText.Origin = new Point(0, i*9);
                tmpText.Transparent = false;
                // The header cell is 8 pixels tall and the rows below it 9, so the row labels sit
                // at y 9, 18, 27 and 36, level with the timing rows.
                tmpText.Size = new Size(i==0 ? 15 : 14, i==0 ? 8 : 9);
                tmpText.Text = column[i];
                tmpText.Font = new System.Drawing.Font("6px2bus", 6);
                tmpText.TextFormat.FormatFlags = System.Drawing.StringFormatFlags.NoWrap;
                tmpText.Inverted = true;
                this.Add(tmpText);
                positions[i] = tmpText;
            }

            // Fills the one-pixel strip at y 8 between the 8-pixel header cell and the first row
            // label, so the inverted column has no gap.
            tmpText = new LcdText();
            tmpText.Initialise();
            tmpText.Origin = new Point(0, 8);
            tmpText.Transparent = false;
            tmpText.Size = new Size(14, 1);
            tmpText.Text = "";
            tmpText.Font = new System.Drawing.Font("6px2bus", 6);
            tmpText.TextFormat.FormatFlags = System.Drawing.StringFormatFlags.NoWrap;
            tmpText.Inverted = true;
            this.Add(tmpText);

            for (int i=0; i<4; i++) {
                lines[i] = new LcdText();
                lines[i].Initialise();
                lines[i].Origin = new Point(14, (i+1)*9);
                lines[i].Transparent = true;
                lines[i].Size = new Size(200, 50);
                lines[i].Text = emptyLine;
                lines[i].Font = new System.Drawing.Font("6px2bus", 6);
                lines[i].TextFormat.FormatFlags = System.Drawing.StringFormatFlags.NoWrap;
                this.Add(lines[i]);
            }
        }

        public override void refresh(LFGBean bean) {
            // Nothing is drawn when there is no race mode or the viewed player has no driver; the
            // previous content stays on screen.
            if (bean.Mode is NoRace) return;

            Driver local = bean.Mode.getDriverByPlayerId(bean.CurrentLFSState.ViewedPlayerId);
            if (local == null)
                return;

            int startPos = 0;
            int localPos = bean.Mode.getPositionByDriver(local);
            int numOfCars = bean.CurrentLFSState.NumberOfPlayers;

            // Shows four consecutive positions: the top four when the viewed player is 1st to 3rd,
            // the last four when last, otherwise two ahead and one behind. Example: 7th of 12
            // gives startPos 5 and rows 5 to 8, and 12th of 12 gives rows 9 to 12.
            if (localPos < 4) {
                startPos = 1;
            }
            else if (localPos == numOfCars) {
                startPos = numOfCars - 3;
            }
            else {
                startPos = localPos-2;
            }

            column[0] = localPos + "";
            positions[0].Text = column[0];

            for (int i=0; i<4; i++) {
                Driver driver = bean.Mode.getDriverAtPosition(i + startPos);
                // An empty position shows the placeholder row.
                if (driver == null) {
                    column[i+1] = "XX";
                    positions[i+1].Text = column[i+1];
                    lines[i].Text = emptyLine;
                    continue;
                }
                // The viewed player's row shows >> instead of its number; other rows show two
                // digits, for example 05.
                if (localPos == i + startPos) {
                    column[i+1] = ">>";
                }
                else {
                    column[i+1] = (i+startPos).ToString("00");
                }
                positions[i+1].Text = column[i+1];
                if (i + startPos == localPos) {
                    renderQualiTimes(driver, local, lines[i]);
                }
                else if (driver != null) {
                    renderQualiTimes(driver, local, lines[i]);
                }
            }
        }

        private void renderQualiTimes(Driver player, Driver local, LcdText text) {
            // The gap is the shown driver's best lap minus the viewed driver's, so slower drivers
            // get a positive gap and the viewed row gets zero. A driver with no lap has a zero
            // best time, so the gap equals the other driver's time, negated when the shown driver
            // is the one without a lap.
            TimeSpan[] times = player.BestLap;

            text.Text = formatLapTime(times[3]);
            text.Text += " ";
            if (local != null) {
                text.Text += formatGapTime(times[3] - local.BestLap[3]);
            }
            else {
                text.Text += "x--.--";
            }
            text.Text += " ";
            text.Text += LFGLcdOutput.stripLFScodes(player.Playername);
        }
    }
}
