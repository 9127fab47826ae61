/*
 * Loads settings from PenaltyReset.xml in the working directory and runs the tracker until Enter.
 */
namespace PenaltyReset
{
	class Program
	{
		private static ConfigurationOptions config = new ConfigurationOptions();

		static void Main(string[] args)
		{
			config = ConfigurationOptions.Deserialize("PenaltyReset.xml");
			PenaltyResetTracker.Run(config);
		}
	}
}
