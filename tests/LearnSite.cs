using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Aurelia.Interface;
using Aurelia.Interface.Bloodsuger;
using SystemCore.UIInterface;
using Xunit;

namespace SystemCore.Tests
{
    /// <summary>
    /// Starts the stand-in of the course web site (stubs/learn_server.py) on a free port and sends every request
    /// to it; stubs/ goes on PATH for the stand-in of explorer.exe.
    /// </summary>
    public class LearnSite : IDisposable
    {
        public static readonly string Stubs = FindStubs();
        private readonly Process _server;

        public LearnSite()
        {
            ProcessStartInfo start = new ProcessStartInfo("python3", "\"" + Path.Combine(Stubs, "learn_server.py") + "\" 0 \"" + Path.Combine(Stubs, "learn.json") + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            _server = Process.Start(start);
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + _server.StandardOutput.ReadLine());
            Environment.SetEnvironmentVariable("PATH", Stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        public void Dispose()
        {
            _server.Kill();
        }

        private static string FindStubs()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "stubs");
        }
    }

    [CollectionDefinition("learn")]
    public class LearnCollection : ICollectionFixture<LearnSite>
    {
    }

    /// <summary>
    /// Each test runs in a working directory of its own, where the local XML and the downloads go.
    /// </summary>
    [Collection("learn")]
    public abstract class LearnTest
    {
        protected IBloodsuger Bloodsuger;
        protected BSModeInfo Info;

        protected LearnTest()
        {
            string dir = Path.Combine(Path.GetTempPath(), "learn-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
        }

        protected bool Login(string user, string password)
        {
            Bloodsuger = new BloodsugerFactory().CreateBloodsugerBehave();
            BooleanArgs<BSModeInfo> result = Bloodsuger.ClLoadBloodsuger(user, password, CourseDisplayMode.LOGIN, null, null);
            Info = result.Value;
            return result.Result;
        }

        /// <summary>
        /// The node reached from the root through these headers.
        /// </summary>
        protected TBSNode Find(params string[] headers)
        {
            TBSNode node = Info.BSUpdateInfo.NewBorn[0].second;
            foreach (string header in headers)
                node = Info.BSUpdateInfo.NewBorn.First(p => p.second == node && p.first.Header == header).first;
            return node;
        }

        protected string[] Children(TBSNode parent)
        {
            return Info.BSUpdateInfo.NewBorn.Where(p => p.second == parent).Select(p => p.first.Header).ToArray();
        }
    }
}
