using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using CodecStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CiscoTelepresencePlugin.Tests
{
    /// <summary>
    /// Runs the codec stand-in on free loopback ports with the shipped sample bookings, copied so
    /// that a test can edit them.
    /// </summary>
    public sealed class CodecFixture : IDisposable
    {
        public static readonly string StandInFolder = FindStandIn(AppDomain.CurrentDomain.BaseDirectory);
        public readonly Codec Codec;
        public readonly int TelnetPort = FreePort(), HttpPort = FreePort(), HttpsPort = FreePort();
        public readonly string BookingsFile = Path.GetTempFileName();
        public readonly StringWriter Output = new StringWriter();
        Listeners _listeners;

        public CodecFixture(int firmware, string password = "secret", params string[] presets)
        {
            File.Copy(Path.Combine(StandInFolder, "bookings.txt"), BookingsFile, true);
            Codec = new Codec(firmware, "admin", password, BookingsFile, presets.Length > 0 ? presets : new[] { "Door", "Table", "Whiteboard", "Window", "Ceiling" }, Output);
            Restart();
        }

        /// <summary>
        /// Closes every session and listens again, as a codec that restarts.
        /// </summary>
        public void Restart()
        {
            _listeners?.Stop();
            _listeners = new Listeners(Codec);
            _listeners.Start(TelnetPort, HttpPort, HttpsPort, new X509Certificate2(Path.Combine(StandInFolder, "localhost.pfx"), ""));
        }

        public int Count(string command)
        {
            lock (Codec.Received) return Codec.Received.Count(c => c.StartsWith(command));
        }

        public void Dispose()
        {
            _listeners.Stop();
            File.Delete(BookingsFile);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Waits up to ten seconds for what happens in the background: the HTTP drivers post
        /// asynchronously, a telnet command's reply is not always read, and polls run on a timer.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition(), "timed out waiting for " + what);
        }

        static string FindStandIn(string folder)
        {
            while (!Directory.Exists(Path.Combine(folder, "stubs", "CodecStandIn")))
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(folder, "stubs", "CodecStandIn");
        }
    }
}
