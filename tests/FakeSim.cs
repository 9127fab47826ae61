using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Plays the sim's server on loopback: takes one connection, sends lines, reads what the
    /// program sends.
    /// </summary>
    class FakeSim : IDisposable
    {
        public const string Version = "Version {}";
        public const string RaceState = "State {\"RaceState\":\"Race\",\"RaceLaps\":{\"Type\":\"Laps\",\"Value\":5},\"ViewedPlayerId\":1,\"NumberOfPlayers\":3}";

        private readonly TcpListener listener;
        private TcpClient client;
        private StreamReader reader;
        private StreamWriter writer;

        public FakeSim()
        {
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <summary>Takes the program's connection and checks that it introduced itself.</summary>
        public void Accept()
        {
            client = listener.AcceptTcpClient();
            client.ReceiveTimeout = 5000;
            NetworkStream stream = client.GetStream();
            reader = new StreamReader(stream, Encoding.UTF8);
            writer = new StreamWriter(stream, new UTF8Encoding(false));
            writer.NewLine = "\n";
            writer.AutoFlush = true;
            Assert.StartsWith("ISI {", Read());
        }

        public void Send(params string[] lines)
        {
            foreach (string line in lines)
                writer.WriteLine(line);
        }

        /// <summary>The program's next line; null when it hung up.</summary>
        public string Read()
        {
            return reader.ReadLine();
        }

        /// <summary>Reads up to the expected line and returns what came before it.</summary>
        public string ReadUntil(string expected)
        {
            StringBuilder before = new StringBuilder();
            string line;
            while ((line = Read()) != expected)
            {
                Assert.True(line != null, "the program hung up before sending " + expected + "; it sent:\n" + before);
                before.AppendLine(line);
            }
            return before.ToString();
        }

        public void Hangup()
        {
            client.Close();
        }

        public void Dispose()
        {
            if (client != null)
                client.Close();
            listener.Stop();
        }
    }
}
