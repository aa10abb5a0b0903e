// Stand-in for the home controller and the MyHS account/relay service: runs StubServer on 127.0.0.1 (default port 5080)
// until Ctrl+C. Usage: dotnet run --project stubs/Server [-- --port N]
using System;
using System.Threading;

namespace ObbeRio.Server
{
    /// <summary>
    /// Reads an optional --port (default 5080; a bad value prints usage and returns 2), starts the
    /// server, prints its URL, account and systems, then waits for Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] arguments)
        {
            var port = 5080;
            var portIndex = Array.IndexOf(arguments, "--port");
            if (portIndex >= 0 && (portIndex + 1 >= arguments.Length || !int.TryParse(arguments[portIndex + 1], out port)))
            {
                Console.Error.WriteLine("Usage: ObbeRio.Server [--port N]");
                return 2;
            }

            using (var server = StubServer.Start(port))
            using (var stopped = new ManualResetEventSlim())
            {
                Console.CancelKeyPress += (sender, eventArguments) =>
                {
                    eventArguments.Cancel = true;
                    stopped.Set();
                };
                Console.WriteLine("ObbeRio stub server listening on " + server.Url + " (account " + server.Home.Username + " / " + server.Home.Password + ")");
                foreach (var system in server.Home.Systems)
                {
                    Console.WriteLine("  system " + system["license"] + " \"" + system["friendly_name"] + "\"" + ((bool)system["online"] ? "" : " (offline)"));
                }
                Console.WriteLine("Set OBBERIO_MYHS_URL=" + server.Url.Replace("127.0.0.1", "localhost") + " to use it as MyHS and relay. Ctrl+C stops it.");
                stopped.Wait();
            }
            return 0;
        }
    }
}
