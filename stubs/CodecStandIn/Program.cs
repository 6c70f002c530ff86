// Stand-in for the meeting room's video codec (a device, not rebuilt). Starts one firmware, 7 or 9,
// on 127.0.0.1 and prints each command it receives and each change of state, until Enter.
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace CodecStandIn
{
    public static class Program
    {
        const string Usage = "CodecStandIn --firmware 7|9 --telnet PORT --http PORT --https PORT --cert FILE.pfx --user NAME --password PASSWORD --bookings FILE --presets NAME,NAME,...";

        public static int Main(string[] args)
        {
            var options = Enumerable.Range(0, args.Length / 2).ToDictionary(i => args[2 * i].TrimStart('-'), i => args[2 * i + 1]);
            string[] required = { "firmware", "telnet", "http", "user", "password", "bookings", "presets" };
            if (args.Length % 2 != 0 || required.Any(o => !options.ContainsKey(o)))
            {
                Console.Error.WriteLine("usage: " + Usage);
                return 2;
            }
            var codec = new Codec(int.Parse(options["firmware"]), options["user"], options["password"], options["bookings"],
                options["presets"].Split(','), Console.Out);
            var listeners = new Listeners(codec);
            listeners.Start(int.Parse(options["telnet"]), int.Parse(options["http"]), options.ContainsKey("https") ? int.Parse(options["https"]) : 0,
                options.ContainsKey("cert") ? new X509Certificate2(options["cert"], "") : null);
            // With no input (started in the background) it runs until it is killed.
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            listeners.Stop();
            return 0;
        }
    }
}
