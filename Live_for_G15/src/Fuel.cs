/*
 * Tracks a car's fuel level lap by lap, works out per-lap and average use from it, and in race
 * mode computes how much to refuel. The caller sets Currentfuel, calls calculateFuelConsumption
 * once per lap, then calls calculateFuelAlert, which reads the average and laps-left values the
 * first call has built up. Fuel values are handled as fractions of a tank that start at 1, while
 * the refuel amount is scaled by 100 and kept within 0..100. reset puts every field back to its
 * declared starting value.
 */
using System;

using log4net;
using System.Reflection;

namespace Live_for_G15
{
    class Fuel
    {
        /// <summary>
        /// -1 marks that no lap-end reading exists yet, so the first calculateFuelConsumption call
        /// only records a reading.
        /// </summary>
        private float lastlapfuel = -1F;
        /// <summary>
        /// Counts only laps whose fuel dropped, so it is the divisor for the average and not the
        /// number of laps driven.
        /// </summary>
        private int lapsdone = 0;
        /// <summary>
        /// Fuel used on the last measured lap; it stays -1 until a lap is measured, and getLapsLeft
        /// and calculateFuelAlert treat any value not above zero as no data.
        /// </summary>
        private float fuelconsumption = -1F;
        private float pitstopstartfuel = 0F;
        private float totalfuelconsumption = 0F;
        private float currentfuel = 1F;
        private bool fuelalert = false;
        private float refuelAmount = 1F;

        public Fuel()
        {
        }

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        public float Lastlapfuel
        {
            get { return lastlapfuel; }
            set { lastlapfuel = value; }
        }

        public float Pitstopstartfuel
        {
            get { return pitstopstartfuel; }
            set { pitstopstartfuel = value; }
        }

        public float Fuelconsumption
        {
            get { return fuelconsumption; }
            set { fuelconsumption = value; }
        }

        public float TotalFuelconsumption
        {
            get { return totalfuelconsumption; }
            set { totalfuelconsumption = value; }
        }

        public float Currentfuel
        {
            get { return currentfuel; }
            set { currentfuel = value; }
        }

        public bool Fuelalert
        {
            get { return fuelalert; }
            set { fuelalert = value; }
        }

        public float RefuelAmount
        {
            get { return refuelAmount; }
            set { refuelAmount = value; }
        }


        /// <summary>
        /// Sets the same values as the field initialisers; keep both in step when a field is added.
        /// </summary>
        public void reset()
        {
            if (log.IsDebugEnabled)
                log.Debug("Resetting fuel object");

            lapsdone = 0;
            lastlapfuel = -1F;
            fuelconsumption = -1F;
            totalfuelconsumption = 0;
            currentfuel = 1F;
            fuelalert = false;
            refuelAmount = 1F;
            pitstopstartfuel = 0F;
        }

        public float getAverageFuelConsumption()
        {
            // Float division by the int counter, so with no counted laps 0/0 gives NaN; callers in
            // this class reach it only after fuelconsumption is above zero, which implies at least
            // one counted lap.
            return totalfuelconsumption / lapsdone;
        }

        public int getLapsLeft()
        {
            int result = -1;
            if (fuelconsumption > 0)
            {
                // Counts whole laps only: 0.30 left at 0.08 per lap gives 3.75, floored to 3.
                result = (int)Math.Floor(currentfuel / this.getAverageFuelConsumption());
            }

            return result;
        }

        public void calculateFuelConsumption()
        {
            // A higher or equal reading, such as one after refuelling, is not counted as a lap, so
            // a pit stop never adds negative usage to the total.
            if (lastlapfuel > currentfuel)
            {
                fuelconsumption = lastlapfuel - currentfuel;
                totalfuelconsumption += fuelconsumption;
                lapsdone++;
            }

            // Always updated, so the next lap is measured from this reading even when this one was
            // skipped.
            lastlapfuel = currentfuel;
        }

        public void calculateFuelAlert(Mode mode, FullMotion.LiveForSpeed.InSim.Events.State state, int lapsDone, DateTime elapsedTime)
        {
            if (fuelconsumption > 0)
            {
                // On while fuel for fewer than two laps is left; the race branch below can clear it.
                fuelalert = this.getLapsLeft() < 2;

                //calculate refuel amount
                if (mode is Race)
                {
                    if (log.IsDebugEnabled)
                        log.Debug("Refuel calc: Mode is Race");

                    // Stays 1 when the race length is neither laps nor time, and that value clears
                    // the alert further down.
                    int lapsToGo = 1;
                    if (state.RaceLaps.Type.Equals(FullMotion.LiveForSpeed.InSim.LapInfoType.Laps))
                    {
                        int raceLaps = state.RaceLaps.Value;

                        if (log.IsDebugEnabled)
                            log.Debug("Refuel calc: Type is Lap, Value:" + raceLaps);

                        // values above 99 count in steps of ten laps beyond 100
                        if (raceLaps > 99)
                        {
                            // For example, 105 becomes 150.
                            raceLaps = (raceLaps - 100) * 10 + 100;
                        }
                        // Uses the lapsDone argument, the laps driven in this race, not the
                        // lapsdone field.
                        lapsToGo = raceLaps - lapsDone;
                    }
                    else if (state.RaceLaps.Type.Equals(FullMotion.LiveForSpeed.InSim.LapInfoType.Time))
                    {
                        // Time races carry their length in hours.
                        int raceHours = state.RaceLaps.Value;

                        // elapsedTime is used as the race start, so this is the time driven so
                        // far.
                        TimeSpan lapsDuration = DateTime.Now - elapsedTime;
                        long lapsTicks = lapsDuration.Ticks;
                        long raceTicks = new TimeSpan(raceHours, 0, 0).Ticks;

                        long remainingRaceTicks = raceTicks - lapsTicks;
                        // Projects laps at the average pace so far and adds one: in a 1 hour race,
                        // 20 minutes in with 10 laps done, 40/20*10 = 20, plus 1 gives 21.
                        lapsToGo = (int)Math.Floor((remainingRaceTicks / (double)lapsTicks) * lapsDone) + 1;

                        if (log.IsDebugEnabled)
                        {
                            TimeSpan averageLap = new TimeSpan(lapsTicks / lapsDone);
                            log.Debug("Refuel calc: ElapsedTime:" + lapsDuration);
                            log.Debug("Refuel calc: lapsDone:" + lapsDone);
                            log.Debug("Refuel calc: AvgLap:" + averageLap);
                            log.Debug("Refuel calc: Remaining laps:" + ((remainingRaceTicks / (double)lapsTicks) * lapsDone));
                            log.Debug("Refuel calc: Calculated remaining laps:" + lapsToGo);
                        }
                    }

                    // Takes the fuel for the laps after this one, subtracts what remains once this
                    // lap's average is burnt, scales by 100, rounds up and adds one; with 5 laps
                    // to go, 0.08 average and 0.20 left, 4*0.08 - 0.12 = 0.20, which is 20 before
                    // rounding up and adding one.
                    this.refuelAmount = (float)Math.Ceiling((((lapsToGo - 1) * this.getAverageFuelConsumption() - (currentfuel - this.getAverageFuelConsumption())) * 100F)) + 1.0F;

                    // A negative value means the fuel on board already covers the remaining laps,
                    // so it is clamped to 0.
                    if (this.refuelAmount > 100)
                    {
                        this.refuelAmount = 100;
                    }
                    else if (this.refuelAmount < 0)
                    {
                        this.refuelAmount = 0;
                    }

                    // Clears the alert in the last lap, or when nothing needs adding, even if
                    // under two laps of fuel are left.
                    if (lapsToGo < 2 || this.refuelAmount == 0)
                    {
                        fuelalert = false;
                    }
                    else
                    {
                        if (log.IsDebugEnabled)
                        {
                            log.Debug("Refuel calc: Fuel consumption:" + this.getAverageFuelConsumption());
                            log.Debug("Refuel calc: Current Fuel:" + currentfuel);
                            log.Debug("Refuel calc: Remaining Laps:" + lapsToGo);
                            log.Debug("Refuel calc: RefuelAmout:" + this.refuelAmount);
                        }
                    }
                }
            }
            else
            {
                // No lap has been measured yet, so there is no alert.
                fuelalert = false;
            }
        }
    }
}
