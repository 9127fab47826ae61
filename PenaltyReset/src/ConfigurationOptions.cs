/*
 * Holds the program settings as four groups of public fields with defaults, which XmlSerializer
 * writes to and reads from an XML file. Deserialize reads a whole file into a new
 * ConfigurationOptions, and Serialize writes one out, creating or overwriting the file.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace PenaltyReset
{
	public class ConnectionOptions
	{
		public string HostAddress;
		public int Port;
		public string AdminPassword;

		public ConnectionOptions()
		{
			HostAddress = "127.0.0.1";
			Port = 29999;
			AdminPassword = "";
		}
	}

	public class PenaltyOptions
	{
		/// <summary>
		/// Read in seconds but compared with pit stop times in milliseconds after multiplying by
		/// 1000, so the default of 15 means a stop must exceed 15000 ms.
		/// </summary>
		public UInt16 PenaltyDurationInSeconds = 15;

		public PenaltyOptions()
		{
		}
	}

	public class MessageOptions
	{
		public bool AnnounceStopTimeToPlayer;
		public string MessageColour = "^1";
		public bool AnnouncePenaltiesEveryLap = true;

		public MessageOptions()
		{
		}
	}

	public class LoggingOptions
	{
		public bool LogToConsole = true;
		public bool LogToFile = true;
		public string LogFileName = "log.txt";

		public LoggingOptions()
		{
		}
	}

	[Serializable]
	public class ConfigurationOptions
	{
		public ConnectionOptions connectionOptions;
		public PenaltyOptions penaltyOptions;
		public MessageOptions messageOptions;
		public LoggingOptions loggingOptions;

		/// <summary>
		/// XmlSerializer calls this constructor before filling in elements, so any group or field
		/// missing from the file keeps these defaults.
		/// </summary>
		public ConfigurationOptions()
		{
			connectionOptions = new ConnectionOptions();
			penaltyOptions = new PenaltyOptions();
			messageOptions = new MessageOptions();
			loggingOptions = new LoggingOptions();
		}

		public static void Serialize(string file, ConfigurationOptions c)
		{
			XmlSerializer serializer = new XmlSerializer(c.GetType());
			StreamWriter sw = File.CreateText(file);

			serializer.Serialize(sw, c);

			sw.Flush();
			sw.Close();
		}

		public static ConfigurationOptions Deserialize(string file)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(ConfigurationOptions));
			using (StreamReader sr = File.OpenText(file))
				return ((ConfigurationOptions)(serializer.Deserialize(sr)));
		}
	}
}
