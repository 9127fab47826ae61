/*
 * Qualifying variant of Driver that orders drivers by best lap and keeps a separate record of the
 * best lap's cumulative splits. Split and lap events go through the base class first and then
 * update the C-prefixed values for the lap in progress. A finished lap is moved into Split1 to
 * Split3 and Lap only when the next lap's first split arrives, so those values trail a finished
 * lap until then. Node timing is not kept for qualifying.
 */
using System;

namespace Live_for_G15
{
    public class QualiDriver : Driver
    {
        private TimeSpan split1 = new TimeSpan(0);
        private TimeSpan split2 = new TimeSpan(0);
        private TimeSpan split3 = new TimeSpan(0);
        private TimeSpan lap = new TimeSpan(0);

        public System.TimeSpan Split1 {
            get { return this.split1; }
            set { this.split1 = value; }
        }

        public System.TimeSpan Split2 {
            get { return this.split2; }
            set { this.split2 = value; }
        }

        public System.TimeSpan Split3 {
            get { return this.split3; }
            set { this.split3 = value; }
        }

        public System.TimeSpan Lap {
            get { return this.lap; }
            set { this.lap = value; }
        }

        private TimeSpan cSplit1 = new TimeSpan(0);
        private TimeSpan cSplit2 = new TimeSpan(0);
        private TimeSpan cSplit3 = new TimeSpan(0);
        private TimeSpan cLap = new TimeSpan(0);

        public System.TimeSpan CSplit1 {
            get { return this.cSplit1; }
            set { this.cSplit1 = value; }
        }

        public System.TimeSpan CSplit2 {
            get { return this.cSplit2; }
            set { this.cSplit2 = value; }
        }

        public System.TimeSpan CSplit3 {
            get { return this.cSplit3; }
            set { this.cSplit3 = value; }
        }

        public System.TimeSpan CLap {
            get { return this.cLap; }
            set { this.cLap = value; }
        }

        internal QualiDriver(FullMotion.LiveForSpeed.InSim.Events.RaceTrackPlayer rtp) {
            this.info = rtp;
        }

        /// <summary>
        /// setNode ignores its input and hasNodeTime reports false for every lap and node, so the
        /// zero DateTime from getNodeTime is not a real time.
        /// </summary>
        public override void setNode(int lap, int node, int position) {
        }

        public override bool hasNodeTime(int lap, int node) {
            return false;
        }

        public override DateTime getNodeTime(int lap, int node) {
            return new DateTime(0);
        }

        public override int CompareTo(Driver other) {
            // A null or non-qualifying other ranks this one after it, and the same player id
            // compares equal whatever the times. Example: if this has no best lap and other has
            // 1:30.00, the result is 1, which places this after other.
            if (!(other is QualiDriver) || other == null)
                return 1;
            if (info.PlayerId.Equals(other.info.PlayerId))
                return 0;

            QualiDriver otherQualiDriver = (QualiDriver) other;

            // If both have no times at all,...
            if (this.BestLap[3].Ticks == 0 && otherQualiDriver.BestLap[3].Ticks == 0)
                return 0;
            // ...if "this" haven's finished an official lap and "other"...
            if (this.BestLap[3].Ticks == 0)
                return 1;
            // ... or "other" hasn't finished an official lap...
            if (other.BestLap[3].Ticks == 0)
                return -1;

            // ... oh, both are finished it's simple:
            return this.BestLap[3].Ticks.CompareTo(otherQualiDriver.BestLap[3].Ticks);
        }

        public override void addLap(FullMotion.LiveForSpeed.InSim.Events.RaceTrackPlayerLap e) {
            base.addLap(e);
            // Held after base.addLap until the next split 1 decides whether this lap replaces Lap.
            this.CLap = e.LapTime;
        }

        public override void addSplit(FullMotion.LiveForSpeed.InSim.Events.RaceTrackPlayerSplitTime s) {
            base.addSplit(s);
            switch (s.Split) {
                case 1:
                    // take over the old informations of a finished lap and...
                    if (this.CLap.Ticks != 0 && (this.CLap < this.Lap || this.Lap.Equals(new TimeSpan(0)))) {
                        this.Split1 = this.CSplit1;
                        this.Split2 = this.CSplit2;
                        this.Split3 = this.CSplit3;
                        this.Lap = this.CLap;
                    }
                    // ...invalidates the last informations
                    this.CSplit1 = s.TotalTime;
                    this.CSplit2 = new TimeSpan(0);
                    this.CSplit3 = new TimeSpan(0);
                    this.CLap = new TimeSpan(0);
                    break;
                case 2:
                    // Splits 2 and 3 also clear CLap, so a finished lap is kept only if split 1 is
                    // the next split event.
                    this.CSplit2 = s.TotalTime;
                    this.CSplit3 = new TimeSpan(0);
                    this.CLap = new TimeSpan(0);
                    break;
                case 3:
                    this.CSplit3 = s.TotalTime;
                    this.CLap = new TimeSpan(0);
                    break;
            }
        }
    }
}
