using System;
using Ixnetro.LgLcdFramework;

namespace Live_for_G15 {
    /// <summary>
    /// Fuel left, the laps it lasts, what to refuel in a race, and an alert when it runs short.
    /// </summary>
    class ScreenGaugeLCDManager : ScreenBaseClass {
        private LcdText fuel;
        private LcdText lapsLeft;
        private LcdText refuel;
        private LcdText alert;

        public void initialize(LFGBean bean) {
            this.Clear();
            fuel = addText(0, 0, 160, 9, "Fuel --%", false);
            lapsLeft = addText(0, 9, 160, 9, "Laps left --", false);
            refuel = addText(0, 18, 160, 9, "Refuel --%", false);
            alert = addText(0, 30, 160, 13, "FUEL ALERT", true);
            alert.Visible = false;
        }

        public override void refresh(LFGBean bean) {
            if (bean.Mode is NoRace) return;

            Fuel f = bean.Fuel;
            fuel.Text = string.Format("Fuel {0:0}%", f.Currentfuel * 100);
            // Nothing is known of the consumption until the fuel has dropped over a whole lap.
            if (f.Fuelconsumption > 0) {
                lapsLeft.Text = "Laps left " + f.getLapsLeft();
            }
            else {
                lapsLeft.Text = "Laps left --";
            }
            // Only a race has an end to refuel for.
            if (f.Fuelconsumption > 0 && bean.Mode is Race) {
                refuel.Text = string.Format("Refuel {0:0}%", f.RefuelAmount);
            }
            else {
                refuel.Text = "Refuel --%";
            }
            alert.Visible = f.Fuelalert;
        }
    }
}
