using System;

namespace Live_for_G15 {
    /// <summary>
    /// Shown while no race is connected: the name and what the soft buttons below do.
    /// </summary>
    class ScreenLogoLCDManager : ScreenBaseClass {
        public void initialize() {
            this.Clear();
            addText(0, 8, 160, 9, "Live for G15", false);
            addText(0, 33, 38, 10, "view", true);
            addText(80, 33, 38, 10, "insim", true);
            addText(120, 33, 40, 10, "exit", true);
        }
    }
}
