using System;
using Live_for_G15.Properties;

namespace Live_for_G15
{
    /// <summary>
    /// Where the sim's InSim port is, from the application settings.
    /// </summary>
    class LFGConfiguration
    {
        public String LFSHost
        {
            get { return Settings.Default.LFSHost; }
        }

        public int InSimPort
        {
            get { return Settings.Default.InSimPort; }
        }

        public String AdminPassword
        {
            get { return Settings.Default.AdminPassword; }
        }
    }
}
