using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using MaximServer;
using Microsoft.AspNetCore.Builder;
using Xunit;

// Xamarin.Forms, the proxy setting and secure storage are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenveLix.Tests
{
    /// <summary>
    /// The stand-in membership and content server (stubs/MaximServer) in this process on a free port, with
    /// a fresh copy of its seed data. HttpClient reaches it through the proxy setting, so the URLs in the
    /// code stay as they are; secure storage is kept in a temp file.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const string AutoconfUrl = "https://autoconf.example/Autoconf.asmx/ELDETIAConnect?OperatorName=YOUR_OPERATOR&ELDETIAUsername=YOUR_USERNAME&ELDETIAAuthenticate=YOUR_AUTH_KEY";
        public const string ContentUrl = "http://content.example:8808/Spin/RenveLix/";

        readonly WebApplication app;

        public ServerFixture()
        {
            StorageFile = Path.Combine(Path.GetTempPath(), "renvelix-tests-" + Guid.NewGuid().ToString("N") + ".json");
            Environment.SetEnvironmentVariable("RENVELIX_STORAGE", StorageFile);
            app = Server.Build("http://127.0.0.1:0");
            app.StartAsync().GetAwaiter().GetResult();
            ProxyUrl = app.Urls.First();
            HttpClient.DefaultProxy = new WebProxy(ProxyUrl);
            State = Server.State;
        }

        /// <summary>What the server holds now; lock State.Gate while reading it.</summary>
        public ServerState State { get; }

        public string ProxyUrl { get; }

        public string StorageFile { get; }

        public Member Member(string membershipNo)
        {
            lock (State.Gate)
            {
                return State.Members.Single(m => m.MembershipNo == membershipNo);
            }
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            File.Delete(StorageFile);
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
