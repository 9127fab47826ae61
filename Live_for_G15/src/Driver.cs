/*
 * Tracks one driver's lap and sector times from InSim split and lap events, and leaves ordering
 * and node timing to subclasses. Each timing array has four slots: the cumulative times at splits
 * 1 to 3 in slots 0 to 2 and the lap time in slot 3, with zero ticks meaning not yet set. addSplit
 * fills currentLap as the lap goes on and records best sector times. addLap then closes the lap:
 * it copies it into lastLap and, if faster, into bestLap, records the final sector and starts a
 * fresh currentLap.
 */
using System;
using FullMotion.LiveForSpeed.InSim.Events;

namespace Live_for_G15
{
    public abstract class Driver : IComparable<Driver>
    {
        private TimeSpan[] lastLap = new TimeSpan[] { new TimeSpan(0), new TimeSpan(0), new TimeSpan(0), new TimeSpan(0) };
        private TimeSpan[] bestLap = new TimeSpan[] { new TimeSpan(0), new TimeSpan(0), new TimeSpan(0), new TimeSpan(0) };
        /// <summary>
        /// Holds the best individual sector times, not cumulative ones: slot 0 is split 1, slots 1
        /// and 2 are the split-to-split sectors, and the slot after the track's last split holds
        /// the split-to-finish sector.
        /// </summary>
        private TimeSpan[] bestPossibleLap = new TimeSpan[] { new TimeSpan(0), new TimeSpan(0), new TimeSpan(0), new TimeSpan(0) };
        private TimeSpan[] currentLap = new TimeSpan[] { new TimeSpan(0), new TimeSpan(0), new TimeSpan(0), new TimeSpan(0) };

        public RaceTrackPlayer info;
        public bool isLocal;

        private int lapsDone = 0;

        public TimeSpan[] LastLap { get { return this.lastLap; } }
        public TimeSpan[] BestLap { get { return this.bestLap; } }
        public TimeSpan[] BestPossibleLap { get { return this.bestPossibleLap; } }
        public TimeSpan[] CurrentLap { get { return this.currentLap; } }

        public int LapsDone {
            get {
                return this.lapsDone;
            }
            set {
                this.lapsDone = value;
            }
        }

        public String Playername { get { return info.Playername; } }

        public abstract void setNode(int lap, int node, int position);
        public abstract bool hasNodeTime(int lap, int node);
        public abstract DateTime getNodeTime(int lap, int node);
        public abstract int CompareTo(Driver other);

        public virtual void addLap(RaceTrackPlayerLap e) {
            this.lapsDone++;
            currentLap[3] = e.LapTime;

            // The whole array is copied, so bestLap keeps the split times of its fastest lap; a
            // zero best lap time means there is none yet.
            if (bestLap[3].Ticks == 0 || currentLap[3] < bestLap[3])
                Array.Copy(currentLap, bestLap, currentLap.Length);
            Array.Copy(currentLap, lastLap, currentLap.Length);

            // Finds the last split passed this lap. Example: with splits at 30 s and 65 s and slot
            // 2 still zero, this gives 1, so a 100 s lap stores a 35 s final sector in
            // bestPossibleLap[2].
            int lastSetSplit = 2;
            for (; lastSetSplit >= 0; lastSetSplit--) {
                if (currentLap[lastSetSplit].Ticks > 0)
                    break;
            }

            if (lastSetSplit >= 0) {
                TimeSpan lastSector = currentLap[3].Subtract(currentLap[lastSetSplit]);
                if (bestPossibleLap[lastSetSplit + 1].Ticks == 0 || lastSector < bestPossibleLap[lastSetSplit + 1])
                    bestPossibleLap[lastSetSplit + 1] = lastSector;
            }

            // A new array is made instead of clearing in place; lastLap and bestLap were filled by
            // copying, and references taken earlier from CurrentLap keep the finished lap.
            this.currentLap = new TimeSpan[] { new TimeSpan(0), new TimeSpan(0), new TimeSpan(0), new TimeSpan(0) };
        }

        public virtual void addSplit(RaceTrackPlayerSplitTime s) {
            switch (s.Split) {
                case 1:
                    currentLap[0] = s.TotalTime;
                    currentLap[1] = new TimeSpan(0);
                    currentLap[2] = new TimeSpan(0);
                    currentLap[3] = new TimeSpan(0);

                    if (bestPossibleLap[0].Ticks == 0 || currentLap[0] < bestPossibleLap[0])
                        bestPossibleLap[0] = currentLap[0];
                    break;
                case 2:
                    currentLap[1] = s.TotalTime;

                    TimeSpan sector2 = currentLap[1].Subtract(currentLap[0]);
                    if (bestPossibleLap[1].Ticks == 0 || sector2 < bestPossibleLap[1])
                        bestPossibleLap[1] = sector2;
                    break;
                case 3:
                    currentLap[2] = s.TotalTime;

                    TimeSpan sector3 = currentLap[2].Subtract(currentLap[1]);
                    if (bestPossibleLap[2].Ticks == 0 || sector3 < bestPossibleLap[2])
                        bestPossibleLap[2] = sector3;
                    break;
            }
        }
    }
}
