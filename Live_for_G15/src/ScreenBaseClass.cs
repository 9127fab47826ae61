/*
 * Base of the screens: a derived screen builds its text fields with addText and keeps them, then
 * refresh rewrites their Text from the bean; the formatters give fixed-width times with dashed
 * placeholders.
 */
using Ixnetro.LgLcdFramework;
using System;
using System.Drawing;

namespace Live_for_G15 {
    /// <summary>
    /// A screen of LFG, drawn from the bean whenever it is active.
    /// </summary>
    class ScreenBaseClass : LcdManager {
        /// <summary>
        /// Empty here, so a screen that does not override it, such as the logo screen, keeps what
        /// it first drew.
        /// </summary>
        public virtual void refresh(LFGBean bean) {
        }

        /// <summary>
        /// Adds a line of text in the screens' small font; inverted text is light on a dark field.
        /// </summary>
        protected LcdText addText(int x, int y, int width, int height, String text, bool inverted) {
            LcdText tmpText = new LcdText();
            tmpText.Initialise();
            tmpText.Origin = new Point(x, y);
            tmpText.Transparent = !inverted;
            tmpText.Size = new Size(width, height);
            tmpText.Text = text;
            tmpText.Font = new System.Drawing.Font("6px2bus", 6);
            tmpText.TextFormat.FormatFlags = System.Drawing.StringFormatFlags.NoWrap;
            tmpText.Inverted = inverted;
            this.Add(tmpText);
            return tmpText;
        }

        protected String formatGapTime(TimeSpan timeSpan) {
            String gapTime = "+--.--";
            String sign = "+";

            // Negating leaves the direction to the sign alone: -1.234 s gives "-01.23".
            if (timeSpan.Ticks < 0) {
                sign = "-";
                timeSpan = timeSpan.Negate();
            }

            int seconds = timeSpan.Minutes*60 + timeSpan.Seconds;

            // Capped to keep two digits: a gap of 2:05.5 gives "+99.50".
            if (seconds > 99)
                seconds = 99;
            gapTime = string.Format("{0}{1:00}.{2:00}", sign, seconds, timeSpan.Milliseconds/10);

            return gapTime;
        }

        protected String formatLapTime(TimeSpan timeSpan) {
            String result = "-:--.--";

            // Zero or negative, as for a lap not yet driven, shows the placeholder; 1:23.456 gives
            // "1:23.45", hundredths cut, not rounded.
            if (timeSpan.Ticks > 0) {
                int minutes = timeSpan.Minutes;
                if (minutes > 9) minutes = 9;

                result = string.Format("{0:0}:{1:00}.{2:00}", minutes, timeSpan.Seconds, timeSpan.Milliseconds/10);
            }

            return result;
        }
    }
}
