/*
 * Keeps one player's latest lap and node position, a timestamp for every tenth node reached, and
 * lap and split times, all in string-keyed tables. setNode updates the position that addLap and
 * addSplit then use as the lap in their keys. Times are therefore filed under whatever lap setNode
 * last reported. CompareTo ranks players by lap, then node, both descending.
 */
using System;
using System.Text.RegularExpressions;
using FullMotion.LiveForSpeed.InSim;
using FullMotion.LiveForSpeed.InSim.Events;
namespace Live_for_G15
{
    public class TrackPlayer : Driver
    {
        internal TrackPlayer(RaceTrackPlayer rtp)
        {
            info = rtp;
            nodeTimes = new System.Collections.Hashtable();
            times = new System.Collections.Hashtable();
        }

        private int myLap;
        private int myNode;
        private System.Collections.Hashtable nodeTimes;
        private System.Collections.Hashtable times;

        public int lap
        {
            get { return myLap; }
        }
        public int node
        {
            get { return myNode; }
        }
        public string Playername
        {
            // Removes each caret and the character after it, so "^1Bob" becomes "Bob".
            get { return Regex.Replace(info.Playername, @"\^.", ""); }
        }
        public override void setNode(int lap, int node, int position)
        {
            myLap = lap;
            myNode = node;
            // Only nodes divisible by ten get a timestamp: lap 3 node 40 is stored under
            // "lap3node40", while node 45 is not stored.
            if (node % 10 == 0)
            {
                nodeTimes[String.Format("lap{0:0}node{1:0}", lap, node)] = DateTime.Now;
            }
        }
        public override bool hasNodeTime(int lap, int node)
        {
            return nodeTimes.ContainsKey(String.Format("lap{0:0}node{1:0}", lap, node));
        }
        public override DateTime getNodeTime(int lap, int node)
        {
            if (hasNodeTime(lap, node))
                return (DateTime)nodeTimes[String.Format("lap{0:0}node{1:0}", lap, node)];
            else
                return new DateTime(0);

        }
        public override int CompareTo(Driver driver)
        {
            TrackPlayer other = (TrackPlayer)driver;
            if (lap == other.lap)
                return node.CompareTo(other.node) * -1;
            return lap.CompareTo(other.lap) * -1;
        }

        public override void addLap(RaceTrackPlayerLap e)
        {
            base.addLap(e);
            // The key uses myLap from the last setNode, not a lap number from the event.
            times[String.Format("lap{0:0}", myLap)] = e.LapTime;
            Console.WriteLine("Added time for player "+Playername+" "+String.Format("lap{0:0}", myLap)+" : "+e.LapTime);
        }

        public override void addSplit(RaceTrackPlayerSplitTime s)
        {
            base.addSplit(s);
            // Stores the cumulative total time, for example under key "lap2split1" for split 1 on
            // lap 2.
            times[String.Format("lap{0:0}split{1:0}", myLap,s.Split)] = s.TotalTime;
            Console.WriteLine("Added time for player " + Playername + " " + String.Format("lap{0:0}split{1:0}", myLap,s.Split) + " : " + s.TotalTime);
        }
    }
}
