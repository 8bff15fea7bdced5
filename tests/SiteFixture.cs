using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Telerik.Lists.Tests
{
    /// <summary>
    /// Runs the example site from a temporary copy of example/ (with the assemblies this test
    /// project was built with) on a free loopback port, by its start command, and stops it at the end.
    /// </summary>
    public sealed class SiteFixture : IDisposable
    {
        private readonly Process process;
        private readonly StringBuilder log = new StringBuilder();

        public SiteFixture()
        {
            this.Folder = Path.Combine(Path.GetTempPath(), "lists-site-" + Guid.NewGuid().ToString("N"));
            Copy(FindExample(), this.Folder);
            string binFolder = Directory.CreateDirectory(Path.Combine(this.Folder, "bin")).FullName;
            foreach (string name in new[] { "Telerik.Lists", "Telerik.Stubs" })
                foreach (string ext in new[] { ".dll", ".pdb" })
                    if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ext)))
                        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ext), Path.Combine(binFolder, name + ext), true);

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            this.Url = "http://127.0.0.1:" + port + "/";

            // setsid gives the site its own process group, so that Dispose can end all of it.
            ProcessStartInfo start = new ProcessStartInfo("setsid", "bash run " + port)
            {
                WorkingDirectory = this.Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            this.process = Process.Start(start);
            this.process.OutputDataReceived += (s, e) => { lock (this.log) this.log.AppendLine(e.Data); };
            this.process.ErrorDataReceived += (s, e) => { lock (this.log) this.log.AppendLine(e.Data); };
            this.process.BeginOutputReadLine();
            this.process.BeginErrorReadLine();

            Stopwatch waited = Stopwatch.StartNew();
            while (new SiteClient(this.Url).Get("Login.aspx") != HttpStatusCode.OK)
            {
                if (this.process.HasExited || waited.Elapsed > TimeSpan.FromMinutes(2))
                {
                    Dispose();
                    throw new InvalidOperationException("The example site did not start:\n" + this.Log);
                }
                System.Threading.Thread.Sleep(500);
            }
        }

        /// <summary>The site's root URL, ending with a slash.</summary>
        public string Url { get; private set; }

        /// <summary>The temporary copy of example/ that the site runs from.</summary>
        public string Folder { get; private set; }

        /// <summary>What the start command printed.</summary>
        public string Log
        {
            get { lock (this.log) return this.log.ToString(); }
        }

        /// <summary>A new browser with no cookies.</summary>
        public SiteClient NewClient()
        {
            return new SiteClient(this.Url);
        }

        /// <summary>A new browser signed in as the user, whose password is the user name.</summary>
        public SiteClient SignIn(string user)
        {
            SiteClient browser = NewClient();
            Assert.True(browser.SignIn(user, user));
            return browser;
        }

        public void Dispose()
        {
            if (!this.process.HasExited)
            {
                Kill("TERM");
                if (!this.process.WaitForExit(15000))
                    Kill("KILL");
            }
            try { Directory.Delete(this.Folder, true); } catch (IOException) { }
        }

        private void Kill(string signal)
        {
            using (Process kill = Process.Start(new ProcessStartInfo("kill", "-" + signal + " -- -" + this.process.Id) { UseShellExecute = false }))
                kill.WaitForExit();
        }

        private static string FindExample()
        {
            for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "example", "run")))
                    return Path.Combine(dir.FullName, "example");
            }
            throw new DirectoryNotFoundException("example/ not found above " + AppDomain.CurrentDomain.BaseDirectory);
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
            {
                string name = Path.GetFileName(dir);
                if (name != "bin" && name != "App_Data")
                    Copy(dir, Path.Combine(to, name));
            }
        }
    }

    /// <summary>Site tests share one running site: mark their classes [Collection("Site")].</summary>
    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }
}
