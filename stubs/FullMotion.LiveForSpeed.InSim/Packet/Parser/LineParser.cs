// Replacement for the InSim client library: the line format, "Name {json}", both ways.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FullMotion.LiveForSpeed.InSim.Packet.Parser
{
    public static class LineParser
    {
        private const string EventNamespace = "FullMotion.LiveForSpeed.InSim.Events.";

        public static string GetName(string line)
        {
            int space = line.IndexOf(' ');
            return space < 0 ? line : line.Substring(0, space);
        }

        /// <summary>
        /// The event class named by the line, filled from its JSON.
        /// </summary>
        public static object Parse(string line)
        {
            string name = GetName(line);
            Type type = typeof(LineParser).Assembly.GetType(EventNamespace + name);
            if (type == null)
            {
                throw new FormatException("Unknown line: " + line);
            }
            string json = line.Length > name.Length ? line.Substring(name.Length + 1) : "{}";
            return JsonConvert.DeserializeObject(json, type);
        }

        public static string Format(string name, object body)
        {
            return name + " " + JsonConvert.SerializeObject(body, new StringEnumConverter());
        }
    }
}
