/*
 * Connects to a Live for Speed server over InSim and keeps, per player ID, the player's name, the
 * last pit stop time and counts of owed drive-through, normal stop-go and long stop-go penalties.
 * Connection and player events keep the name maps current. A car reset adds a long penalty and
 * issues a stop-go by chat command. Penalty events count, clear and re-issue penalties so one stop
 * is served at a time. Run must set the static configuration before construction, since every
 * handler and LogMessage read it; Start may be called once and Stop closes the connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FullMotion.LiveForSpeed.InSim;
using FullMotion.LiveForSpeed.InSim.EventHandlers;
using FullMotion.LiveForSpeed.InSim.Events;
using FullMotion.LiveForSpeed.InSim.Enums;

namespace PenaltyReset
{
	public class PenaltyResetTracker
	{
		/// <summary>
		/// Maps player ID to the name used in chat commands and log lines; connections maps
		/// connection ID to name, and GetConnectionIdFromPlayerId joins the two by name.
		/// </summary>
		private Dictionary<byte, string> players = new Dictionary<byte, string>();
		private Dictionary<byte, string> connections = new Dictionary<byte, string>();
		/// <summary>
		/// These three counts and playerStopTimes are added for a player on join, zeroed at race
		/// start and removed on leave, so a lookup or increment with an unknown ID throws.
		/// </summary>
		private Dictionary<byte, uint> playerLongPenaltyCounts = new Dictionary<byte, uint>();
		private Dictionary<byte, uint> playerSGPenaltyCounts = new Dictionary<byte, uint>();
		private Dictionary<byte, uint> playerDTPenaltyCounts = new Dictionary<byte, uint>();
		/// <summary>
		/// Last pit stop duration in milliseconds from the pit-stop-finish event, checked when a
		/// penalty is cleared.
		/// </summary>
		private Dictionary<byte, uint> playerStopTimes = new Dictionary<byte, uint>();
		/// <summary>
		/// Static so every handler reads the settings passed to Run; it must be assigned before any
		/// event or log call.
		/// </summary>
		private static ConfigurationOptions cfg;

		/// <summary>
		/// Only configures the handler and wires its events; no connection is made until Start.
		/// </summary>
		public PenaltyResetTracker(string host, int port, string adminpass)
		{
			handler = new InSimHandler();
			handler.Configuration.ProgramName = "PenaltyReset";
			handler.Configuration.LFSHost = host;
			handler.Configuration.LFSHostPort = port;
			handler.Configuration.AdminPass = adminpass;
			handler.Configuration.UseTCP = true;

			handler.RaceTrackPlayer += new RaceTrackPlayerHandler(handler_RaceTrackPlayer);
			handler.RaceTrackPlayerLeave += new RaceTrackPlayerLeaveHandler(handler_RaceTrackPlayerLeave);
			handler.RaceTrackCarReset += new RaceTrackCarResetHandler(handler_RaceTrackCarReset);
			handler.RaceTrackPlayerPenalty += new RaceTrackPlayerPenaltyHandler(handler_RaceTrackPlayerPenalty);
			handler.RaceTrackPlayerPitlane += new RaceTrackPlayerPitlaneHandler(handler_RaceTrackPlayerPitlane);
			handler.RaceTrackPlayerPitStopFinish += new RaceTrackPlayerPitStopFinishHandler(handler_RaceTrackPlayerPitStopFinish);
			handler.RaceTrackRaceStart += new RaceTrackRaceStartHandler(handler_RaceTrackRaceStart);
			handler.RaceTrackPlayerLap += new RaceTrackPlayerLapHandler(handler_RaceTrackPlayerLap);
			handler.RaceTrackCarTakeover += new RaceTrackCarTakeoverHandler(handler_RaceTrackCarTakeover);
			handler.RaceTrackConnection += new RaceTrackNewConnectionHandler(handler_RaceTrackConnection);
			handler.RaceTrackConnectionLeave += new RaceTrackConnectionLeaveHandler(handler_RaceTrackConnectionLeave);
			handler.RaceTrackPlayerRename += new RaceTrackPlayerRenameHandler(handler_RaceTrackPlayerRename);
		}

		/// <summary>
		/// Zeroes the counts of every known player rather than removing them, and removes the
		/// instruction buttons from every connection, so nothing carries into the new race.
		/// </summary>
		void handler_RaceTrackRaceStart(InSimHandler sender, RaceTrackRaceStart e)
		{
			foreach (KeyValuePair<byte, string> kvp in players)
			{
				playerLongPenaltyCounts[kvp.Key] = 0;
				playerSGPenaltyCounts[kvp.Key] = 0;
				playerDTPenaltyCounts[kvp.Key] = 0;
				playerStopTimes[kvp.Key] = 0;
			}

			foreach (KeyValuePair<byte, string> kvp in connections)
				DeletePenaltyInstructionButtons(kvp.Key);

			LogMessage("***************************************************************");
			LogMessage("*** New race starting.");
		}

		void handler_RaceTrackPlayer(InSimHandler sender, RaceTrackPlayer e)
		{
			// A repeated join for an ID already held is ignored and keeps its counts.
			if (!players.ContainsKey(e.PlayerId))
			{
				players.Add(e.PlayerId, e.Playername);
				playerLongPenaltyCounts.Add(e.PlayerId, 0);
				playerSGPenaltyCounts.Add(e.PlayerId, 0);
				playerDTPenaltyCounts.Add(e.PlayerId, 0);
				playerStopTimes.Add(e.PlayerId, 0);
				LogMessage("Player joined: {0}", e.Playername);
			}
		}

		void handler_RaceTrackPlayerLeave(InSimHandler sender, RaceTrackPlayerLeave e)
		{
			// The name is read before removal so the log line can show it.
			LogMessage("Player left: {0}", players[e.PlayerId]);

			players.Remove(e.PlayerId);
			playerLongPenaltyCounts.Remove(e.PlayerId);
			playerSGPenaltyCounts.Remove(e.PlayerId);
			playerDTPenaltyCounts.Remove(e.PlayerId);
			playerStopTimes.Remove(e.PlayerId);

		}

		void handler_RaceTrackCarTakeover(InSimHandler sender, RaceTrackCarTakeover e)
		{
			// The player ID keeps its counts; only its name switches to the new connection's name,
			// so later chat commands target that driver.
			LogMessage("Car takeover: {0} -> {1}", connections[e.OldConnectionId], connections[e.NewConnectionId]);
			players[e.PlayerId] = connections[e.NewConnectionId];
			SendPenaltyStatusMessage(e.PlayerId);
		}

		void handler_RaceTrackConnection(InSimHandler sender, RaceTrackConnection e)
		{
			// Add throws if the connection ID is already held.
			connections.Add(e.ConnectionId, e.Playername);
			LogMessage("Connection joined: {0}", connections[e.ConnectionId]);
		}

		void handler_RaceTrackConnectionLeave(InSimHandler sender, RaceTrackConnectionLeave e)
		{
			LogMessage("Connection left: {0}", connections[e.ConnectionId]);
			connections.Remove(e.ConnectionId);
		}

		void handler_RaceTrackPlayerRename(InSimHandler sender, RaceTrackPlayerRename e)
		{
			// The old name is read before the connection entry is overwritten and is used to find
			// the player entry; only the first player with that name is renamed.
			string oldPlayerName = connections[e.ConnectionID];

			foreach (KeyValuePair<byte, string> kvp in players)
				if (kvp.Value == oldPlayerName)
				{
					players[kvp.Key] = e.PlayerName;
					break;
				}

			connections[e.ConnectionID] = e.PlayerName;
			LogMessage("Connection renamed: {0} -> {1}", oldPlayerName, e.PlayerName);
		}

		void handler_RaceTrackPlayerLap(InSimHandler sender, RaceTrackPlayerLap e)
		{
			// When the option is on, each lap repeats the owed list; players with nothing owed get
			// no message.
			if (cfg.messageOptions.AnnouncePenaltiesEveryLap)
				SendPenaltyStatusMessage(e.PlayerId);
		}

		/// <summary>
		/// Adds one long penalty and issues a stop-go by chat command with the player's name; the
		/// longer length is only enforced later from the measured stop time. Everyone is told
		/// through SendInfoMessage.
		/// </summary>
		void handler_RaceTrackCarReset(InSimHandler sender, RaceTrackCarReset e)
		{
			LogMessage("Player reset: {0}", players[e.PlayerId]);
			handler.SendMessage("/p_sg " + players[e.PlayerId]);
			SendInfoMessage(players[e.PlayerId], "Long Stop-go penalty for resetting car.");

			playerLongPenaltyCounts[e.PlayerId]++;
		}

		void handler_RaceTrackPlayerPitlane(InSimHandler sender, RaceTrackPlayerPitlane e)
		{
			// Only stop-go pit lane entries get instructions. With both kinds owed either length
			// counts, because the penalty-cleared branch removes a long penalty for a stop over
			// the configured time and otherwise a normal one over 10 s. Buttons are shown only
			// when a long penalty is owed.
			if (e.EventType == Pitlane.StopGo)
			{
				SendPenaltyStatusMessage(e.PlayerId);

				if ((playerSGPenaltyCounts[e.PlayerId] > 0) && (playerLongPenaltyCounts[e.PlayerId] > 0))
				{
					string message = "You may stop for either 10s or " + cfg.penaltyOptions.PenaltyDurationInSeconds + "s.";
					SendMessageToPlayer(message, e.PlayerId);
					SendPenaltyInstructionButtons(message, GetConnectionIdFromPlayerId(e.PlayerId));
				}
				else if (playerLongPenaltyCounts[e.PlayerId] > 0)
				{
					string message = "You must stop for " + cfg.penaltyOptions.PenaltyDurationInSeconds + "s.";
					SendMessageToPlayer(message, e.PlayerId);
					SendPenaltyInstructionButtons(message, GetConnectionIdFromPlayerId(e.PlayerId));
				}
				else if (playerSGPenaltyCounts[e.PlayerId] > 0)
					SendMessageToPlayer("You must stop for 10s.", e.PlayerId);
			}
		}

		void handler_RaceTrackPlayerPitStopFinish(InSimHandler sender, RaceTrackPlayerPitStopFinish e)
		{
			LogMessage("Pit stop finish: {0}, Duration: {1}", players[e.PlayerId], e.StopTime.ToString());

			if (cfg.messageOptions.AnnounceStopTimeToPlayer)
				SendMessageToPlayer("You were stopped for: " + e.StopTime.ToString() + "ms.", e.PlayerId);

			// Stored for the penalty-cleared event, which compares it with 10000 ms and the long
			// limit; the buttons shown at pit entry are then removed.
			playerStopTimes[e.PlayerId] = e.StopTime;
			DeletePenaltyInstructionButtons(GetConnectionIdFromPlayerId(e.PlayerId));
		}

		void handler_RaceTrackPlayerPenalty(InSimHandler sender, RaceTrackPlayerPenalty e)
		{
			// An admin drive-through is the one this tool re-issues, already counted.
			if (e.NewPenalty == Penalty.DriveThrough && e.Reason != PenaltyReason.Admin)
			{
				// Counts a drive-through given for any reason other than admin.
				playerDTPenaltyCounts[e.PlayerId]++;
				SendPenaltyStatusMessage(e.PlayerId);
			}

			// A validated drive-through takes one off, never going below zero.
			if (e.NewPenalty == Penalty.DriveThroughValid && playerDTPenaltyCounts[e.PlayerId] > 0)
			{
				playerDTPenaltyCounts[e.PlayerId]--;
				SendPenaltyStatusMessage(e.PlayerId);
			}

			// An admin stop-go, new or validated (such as one issued by this tool), only reports
			// status; long penalties are counted at the reset, owed ones before they are re-issued.
			if ((e.NewPenalty == Penalty.StopGo || e.NewPenalty == Penalty.StopGoValid) && e.Reason == PenaltyReason.Admin)
			{
				SendPenaltyStatusMessage(e.PlayerId);
			}
			else if (e.NewPenalty == Penalty.StopGo && e.Reason != PenaltyReason.StopShort)
			{
				// Non-admin stop-gos add a normal penalty, except those with reason StopShort.
				playerSGPenaltyCounts[e.PlayerId]++;
				SendPenaltyStatusMessage(e.PlayerId);
			}
			else if (e.NewPenalty == Penalty.None)
			{
				// A cleared penalty is taken as a served stop, and at most one owed penalty is
				// removed per stop, long first when the stop qualifies. Example with the default
				// 15: with both owed, a 12000 ms stop fails the 15000 test but passes 10000, so
				// one normal penalty is removed. A stop of exactly 10000 ms removes nothing, as
				// both tests are strict.
				if ((playerSGPenaltyCounts[e.PlayerId] > 0) && (playerLongPenaltyCounts[e.PlayerId] > 0))
				{
					if (playerStopTimes[e.PlayerId] > cfg.penaltyOptions.PenaltyDurationInSeconds * 1000)
						playerLongPenaltyCounts[e.PlayerId]--;
					else if (playerStopTimes[e.PlayerId] > 10000)
						playerSGPenaltyCounts[e.PlayerId]--;
					else
						SendMessageToPlayer("You didn't stop for long enough.", e.PlayerId);
				}
				else if (playerLongPenaltyCounts[e.PlayerId] > 0)
				{
					if (playerStopTimes[e.PlayerId] > cfg.penaltyOptions.PenaltyDurationInSeconds * 1000)
						playerLongPenaltyCounts[e.PlayerId]--;
					else
						SendMessageToPlayer("You didn't stop for long enough.", e.PlayerId);
				}
				else if (playerSGPenaltyCounts[e.PlayerId] > 0)
				{
					if (playerStopTimes[e.PlayerId] > 10000)
						playerSGPenaltyCounts[e.PlayerId]--;
					else
						SendMessageToPlayer("You didn't stop for long enough.", e.PlayerId);
				}

				// Whatever is still owed is re-issued one at a time: a stop-go while any long or
				// normal penalty remains, then a drive-through, so each clear comes back here
				// until all counts reach zero.
				if (playerLongPenaltyCounts[e.PlayerId] > 0 || playerSGPenaltyCounts[e.PlayerId] > 0)
					handler.SendMessage("/p_sg " + players[e.PlayerId]);
				else if (playerDTPenaltyCounts[e.PlayerId] > 0)
					handler.SendMessage("/p_dt " + players[e.PlayerId]);
				else
					SendMessageToPlayer("You don't have any more penalties to complete.", e.PlayerId);
			}
		}

		/// <summary>
		/// Returns the first connection whose name equals the player's, or 0 when none matches; the
		/// player ID must be known.
		/// </summary>
		byte GetConnectionIdFromPlayerId(byte PlayerId)
		{
			string playerName = players[PlayerId];

			foreach (KeyValuePair<byte, string> kvp in connections)
				if (kvp.Value == playerName)
					return kvp.Key;

			return 0;
		}

		void SendPenaltyInstructionButtons(string DurationMessage, byte ConnectionId)
		{
			// IDs 0 and 1 must match those removed in DeletePenaltyInstructionButtons; the first
			// button is a fixed warning and the second shows the stop length.
			LfsButton button = new LfsButton(0);
			button.Left = 25;
			button.Top = 26;
			button.Width = 150;
			button.Height = 13;
			button.Color = ButtonColor.Dark;
			button.Text = "** DO NOT GO WHEN YOU SEE [FINISHED] APPEAR **";

			LfsButton button2 = new LfsButton(1);
			button2.Left = 50;
			button2.Top = 65;
			button2.Width = 100;
			button2.Height = 10;
			button2.Color = ButtonColor.Dark;
			button2.Text = DurationMessage;

			handler.ShowButton(button, ConnectionId);
			handler.ShowButton(button2, ConnectionId);
		}

		/// <summary>
		/// Called for every connection at race start and for the player's connection after each pit
		/// stop, whether or not buttons were shown.
		/// </summary>
		void DeletePenaltyInstructionButtons(byte ConnectionId)
		{
			handler.DeleteButton(0, ConnectionId);
			handler.DeleteButton(1, ConnectionId);
		}

		/// <summary>
		/// Sends nothing when all three counts are zero; otherwise sends a header, then one line
		/// per nonzero kind, drive-through first.
		/// </summary>
		void SendPenaltyStatusMessage(byte PlayerId)
		{
			if (playerLongPenaltyCounts[PlayerId] > 0 || playerSGPenaltyCounts[PlayerId] > 0 || playerDTPenaltyCounts[PlayerId] > 0)
			{
				SendMessageToPlayer("Penalties to complete:", PlayerId);

				if (playerDTPenaltyCounts[PlayerId] > 0)
					SendMessageToPlayer("Drive-through: " + playerDTPenaltyCounts[PlayerId].ToString(), PlayerId);

				if (playerSGPenaltyCounts[PlayerId] > 0)
					SendMessageToPlayer("Normal (10s): " + playerSGPenaltyCounts[PlayerId].ToString(), PlayerId);

				if (playerLongPenaltyCounts[PlayerId] > 0)
					SendMessageToPlayer("Long (" + cfg.penaltyOptions.PenaltyDurationInSeconds + "s): " + playerLongPenaltyCounts[PlayerId].ToString(), PlayerId);
			}
		}

		/// <summary>
		/// Logs once, then sends to every player with per-player logging off, so the log gets one
		/// line rather than one per recipient.
		/// </summary>
		void SendInfoMessage(string subject, string message)
		{
			LogMessage("  ==> ALL: \"{0}: {1}\"", subject, message);

			foreach (KeyValuePair<byte, string> kvp in players)
				SendMessageToPlayer(subject + ":" + cfg.messageOptions.MessageColour + " " + message, kvp.Key, false);
		}

		void SendMessageToPlayer(string message, byte playerID)
		{
			SendMessageToPlayer(message, playerID, true);
		}

		void SendMessageToPlayer(string message, byte playerID, bool logMessage)
		{
			// Logging looks up the player's name, so the ID must be in players.
			if (logMessage)
				LogMessage("  ==> {0}: \"{1}\"", players[playerID], message);

			// Every message is prefixed with the configured colour code.
			handler.SendMessageToPlayer(cfg.messageOptions.MessageColour + message, playerID);
		}

		void LogMessage(string message, params object[] args)
		{
			// Each line is timestamped and then has colour codes stripped, so console and file
			// show plain text.
			string formattedMessage = System.DateTime.Now.ToString() + " -- " + string.Format(message, args);
			formattedMessage = StripLFSColourCodes(formattedMessage);

			if (cfg.loggingOptions.LogToConsole)
				Console.WriteLine(formattedMessage);

			if (cfg.loggingOptions.LogToFile)
			{
				// The file is opened for append, written, flushed and closed on every call.
				StreamWriter sw = File.AppendText(cfg.loggingOptions.LogFileName);
				sw.WriteLine(formattedMessage);
				sw.Flush();
				sw.Close();
			}
		}

		private string StripLFSColourCodes(string str)
		{
			// Removes ^0 through ^8, so "^3Bob ^7left" becomes "Bob left"; other caret sequences
			// stay.
			for (int i = 0; i <= 8; i++)
				str = str.Replace("^" + i, "");

			return str;
		}

		#region Start and Stop Handling
		private bool started;
		private bool running;

		public void Start()
		{
			// The flag is never cleared, so a second Start throws even after Stop.
			if (started)
				throw new InvalidOperationException("RaceTracker cannot be started multiple times");

			// Initialize runs before the info requests, which are sent through the handler.
			handler.Initialize();

			started = true;
			running = true;

			//Request player and connection information (required for rename/add/leave/etc. events).
			handler.RequestPlayerInfo();
			handler.RequestConnectionInfo();
		}

		public void Stop()
		{
			// Calling Stop again, or before Start, does nothing.
			if (running)
			{
				handler.Close();
				running = false;
			}
		}
		#endregion
		#region STATIC
		public static void Run(ConfigurationOptions configurationOptions)
		{
			// Set first because the constructor's handlers and LogMessage read the static cfg.
			cfg = configurationOptions;

			PenaltyResetTracker Tracker = new PenaltyResetTracker(cfg.connectionOptions.HostAddress, cfg.connectionOptions.Port, cfg.connectionOptions.AdminPassword);

			Tracker.Start();
			Console.WriteLine("Tracker started. Press Enter to Exit...");
			// Blocks until Enter is pressed, then closes the connection.
			Console.ReadLine();
			Tracker.Stop();
		}
		#endregion

		/// <summary>
		/// Static, so it is shared by all instances and each constructor replaces it.
		/// </summary>
		private static InSimHandler handler;
	}
}
