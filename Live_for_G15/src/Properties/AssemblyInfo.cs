using System.Runtime.CompilerServices;

// log4net reads its settings from the application's configuration file.
[assembly: log4net.Config.XmlConfigurator(Watch = false)]
[assembly: InternalsVisibleTo("Tests")]
