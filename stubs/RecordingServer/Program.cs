// Start of the recording-server stand-in: RecordingServer.exe [port] [data file].
// Each line typed on the console is taken as a registration code to approve.
using System;
using System.IO;

namespace Stubs.RecordingServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            var data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            using (var server = new RecordingServer(port, data))
            {
                server.Log += Console.WriteLine;
                server.Start();
                Console.WriteLine($"Recording server stand-in on {server.BaseUrl}; type a registration code to approve it; Ctrl+C stops it.");
                string line;
                while ((line = Console.ReadLine()) != null)
                    if (line.Trim().Length > 0)
                        Console.WriteLine(server.Approve(line) ? $"approved {line}" : $"no registration code {line}");
                // Without a console (started in the background) it serves until it is ended.
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
            return 0;
        }
    }
}
