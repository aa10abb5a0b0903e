using System;
using System.IO;
using System.Runtime.CompilerServices;
using ObbeRio.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObbeRio.Tests
{
    /// <summary>
    /// Before any test: a fresh home folder, and the stand-in server on a free loopback port, which the MyHS URLs point at
    /// </summary>
    public static class TestHome
    {
        public static StubServer Server { get; private set; }
        public static string Folder { get; private set; }

        /// <summary>
        /// The direct login target, "127.0.0.1:PORT"
        /// </summary>
        public static string HostAndPort => new Uri(Server.Url).Authority;

        public const string Username = "demo";
        public const string Password = "demo1234";
        public const string OnlineLicense = "100201";

        /// <summary>
        /// Runs once when the assembly loads, before any test, so all tests share one home folder
        /// and server.
        /// </summary>
        [ModuleInitializer]
        internal static void Start()
        {
            Folder = Path.Combine(Path.GetTempPath(), "obberio-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Folder, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Folder);
            Server = StubServer.Start();
            Environment.SetEnvironmentVariable("OBBERIO_MYHS_URL", Server.Url.Replace("127.0.0.1", "localhost"));
        }

        public static string Documents => Path.Combine(Folder, "Documents");
    }
}
