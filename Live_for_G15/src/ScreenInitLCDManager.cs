using System;
using Ixnetro.LgLcdFramework;

namespace Live_for_G15 {
    /// <summary>
    /// Messages about starting up and connecting, the last five lines of them.
    /// </summary>
    class ScreenInitLCDManager : ScreenBaseClass {
        private const int LINES = 5;
        private LcdText[] lines = new LcdText[LINES];
        private String text = "";

        public void initialize() {
            this.Clear();
            for (int i=0; i<LINES; i++) {
                lines[i] = addText(0, i*8, 160, 9, "", false);
            }
            show();
        }

        public void append(String message) {
            text += message;
            String[] pieces = text.Split('\n');
            // A text ending in a line break leaves an empty last piece, which is no line yet.
            int keep = pieces[pieces.Length - 1].Length == 0 ? LINES + 1 : LINES;
            if (pieces.Length > keep) {
                text = String.Join("\n", pieces, pieces.Length - keep, keep);
            }
            show();
        }

        public void write(String message) {
            text = message;
            show();
        }

        private void show() {
            String[] pieces = text.Split('\n');
            for (int i=0; i<LINES; i++) {
                lines[i].Text = i < pieces.Length ? pieces[i] : "";
            }
        }
    }
}
