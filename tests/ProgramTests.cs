using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Privobex.Tests
{
    // the ProGet web server program, run as a user runs it
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Four levels up from this output folder, then the program's bin, the folder named by this
        /// output's parent, and net48.
        /// </summary>
        private static readonly string ProgramDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "..", "Privobex.ProGet.WebServer", "bin", new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48"));
        private static readonly string ProgramPath = Path.Combine(ProgramDir, "ProGetWebServer.exe");
        /// <summary>
        /// A new folder for each test, since xUnit makes one instance per test; Dispose deletes it.
        /// </summary>
        private readonly string stubsDir = Path.Combine(Path.GetTempPath(), "stubs" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(this.stubsDir))
                Directory.Delete(this.stubsDir, true);
        }

        private sealed class RunningProgram
        {
            public Process Process;
            public readonly StringBuilder Output = new StringBuilder();
            public Thread[] Readers;
        }

        private RunningProgram Start(string fileName, params string[] args)
        {
            // Runs in the program's folder; stdin is redirected so the Ctrl+C byte can be written
            // to it.
            var info = new ProcessStartInfo(fileName, string.Join(" ", args)) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = ProgramDir };
            info.EnvironmentVariables["PRIVOBEX_STUBS_DIR"] = this.stubsDir;
            var running = new RunningProgram { Process = new Process { StartInfo = info } };
            running.Process.Start();
            // read as it comes, not by lines: what a terminal is sent (ESC[2J) may end no line
            running.Readers = new[] { running.Process.StandardOutput, running.Process.StandardError }.Select(reader => new Thread(() =>
            {
                var buffer = new char[1024];
                for (int read; (read = reader.Read(buffer, 0, buffer.Length)) > 0; )
                    lock (running.Output) running.Output.Append(buffer, 0, read);
            }) { IsBackground = true }).ToArray();
            foreach (var reader in running.Readers)
                reader.Start();
            return running;
        }

        private static string Finish(RunningProgram running, int expectedExitCode)
        {
            // Readers are joined only after exit: a program that has not ended keeps its pipes
            // open, so the join would block.
            bool exited = running.Process.WaitForExit(60000);
            if (exited)
                foreach (var reader in running.Readers)
                    reader.Join(); // the output is read to its end
            string output;
            lock (running.Output)
                output = running.Output.ToString();
            // The output becomes the failure message, so a timeout shows what the program printed.
            Assert.True(exited, output);
            Assert.Equal(expectedExitCode, running.Process.ExitCode);
            return output;
        }

        private static bool Said(RunningProgram running, string text)
        {
            lock (running.Output)
                return running.Output.ToString().Contains(text);
        }

        private string Run(int expectedExitCode, params string[] args)
        {
            // Only the path is quoted; the args are joined as they are, so callers quote any
            // argument that holds spaces.
            return Finish(this.Start("mono", "\"" + ProgramPath + "\"", string.Join(" ", args)), expectedExitCode);
        }

        private static int FreePort()
        {
            // Port 0 makes the system pick a free port, which is then released so the program can
            // bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string GetPage(string url)
        {
            // The server needs time to start: up to 120 failures, 500 ms apart (about a minute),
            // before the WebException escapes.
            for (int attempt = 0; ; attempt++)
            {
                try { using (var client = new WebClient()) return client.DownloadString(url); }
                catch (WebException) when (attempt < 120) { Thread.Sleep(500); }
            }
        }

        [Fact]
        public void UsageListsTheActionsAndArguments()
        {
            // No action and an unknown action both print the usage and exit with 255.
            foreach (var output in new[] { this.Run(255), this.Run(255, "Bogus") })
            {
                foreach (var expected in new[] { "Run", "Install", "Uninstall", "ListReservations", "ReserveUrls", "DeleteReservations", "/urls=", "/user=", "/domain=", "/password=" })
                    Assert.Contains(expected, output);
            }
        }

        [Fact]
        public void RunServesTheWebApplicationUntilInterrupted()
        {
            string url = "http://localhost:" + FreePort() + "/";
            // Mono sees Ctrl+C only on a terminal, and not on a "dumb" one (as CI's TERM may be): script gives the program
            // one, and passes on the Ctrl+C typed into it; exec, for a shell left waiting (as dash does) dies of the Ctrl+C
            var running = this.Start("script", "-qfec", "\"exec env TERM=xterm mono '" + ProgramPath + "' run /urls=" + url + "\"", "/dev/null");
            Assert.Contains("<h1>ProGet</h1>", GetPage(url));
            // when the program first takes Ctrl+C, Mono sets up the terminal: it asks where the cursor is (ESC[6n), waits
            // about a second for an answer, then clears the screen (ESC[2J). Mono does not take what is typed as the
            // terminal's answer; it hangs, for good, on a Ctrl+C in that second: the first Ctrl+C waits for ESC[2J.
            // Then Ctrl+C until the program has taken it, never after, for a Ctrl+C while Mono shuts down kills it
            for (int wait = 0; wait < 600 && !running.Process.HasExited && !Said(running, "\u001b[2J"); wait++)
                Thread.Sleep(100);
            // Up to 20 tries of 3 s each, stopping as soon as the program reports that it took the
            // Ctrl+C.
            for (int attempt = 0; attempt < 20 && !running.Process.HasExited && !Said(running, "CANCEL detected"); attempt++)
            {
                running.Process.StandardInput.Write('\u0003');
                running.Process.StandardInput.Flush();
                running.Process.WaitForExit(3000);
            }
            Assert.Contains("Stopping the Web Server...", Finish(running, 0)); // the program may end before it says "Stopped."

            // Run without /urls exits with 254, not the 255 that Install gives.
            Assert.Contains("No server URL's specified", this.Run(254, "Run"));
        }

        [Fact]
        public void ServiceModeServesTheWebApplicationUntilStopped()
        {
            string url = "http://localhost:" + FreePort() + "/", lockFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lock");
            // --no-daemon keeps mono-service in the foreground so its output is captured; the lock
            // file receives its process id.
            var running = this.Start("mono-service", "--no-daemon", "-l:" + lockFile, "\"" + ProgramPath + "\"", "/s", "\"/urls=" + url + "\"");
            Assert.Contains("<h1>ProGet</h1>", GetPage(url + "Default.aspx"));
            // kill sends SIGTERM, which stops the service.
            Process.Start("kill", File.ReadAllText(lockFile).Trim()).WaitForExit();
            Assert.Contains("Stopping the Web Server...", Finish(running, 0));
        }

        [Fact]
        public void InstallRecordsTheServiceAndUninstallRemovesIt()
        {
            Assert.Contains("URL must be specified.", this.Run(255, "Install"));
            this.Run(0, "Install", "/urls=http://+:8624/");
            string[] service = File.ReadAllLines(Path.Combine(this.stubsDir, "services", "INEDOPROGETWEBSRV"));
            Assert.Contains("BinaryPathName=\"" + ProgramPath + "\" /s \"/urls=http://+:8624/\"", service);
            Assert.Contains("Description=Hosts the ProGet web application.", service);

            Assert.Contains("Service removed.", this.Run(0, "Uninstall"));
            Assert.False(File.Exists(Path.Combine(this.stubsDir, "services", "INEDOPROGETWEBSRV")));
            Assert.Contains("Unable to uninstall service", this.Run(254, "Uninstall"));
        }

        [Fact]
        public void UrlsAreReservedListedAndDeleted()
        {
            Assert.Contains("URL must be specified to make a reservation.", this.Run(255, "ReserveUrls"));
            Assert.Contains("URL to delete must be specified.", this.Run(255, "DeleteReservations"));

            // Several URLs are separated by semicolons; arguments with spaces are quoted for the
            // command line.
            this.Run(0, "ReserveUrls", "\"/urls=http://+:8624/;http://localhost:8625/\"", "\"/domain=NT AUTHORITY\"", "\"/user=NETWORK SERVICE\"");
            string listed = this.Run(0, "ListReservations");
            Assert.Contains("http://+:8624/ (NT AUTHORITY\\NETWORK SERVICE)", listed);
            Assert.Contains("http://localhost:8625/ (NT AUTHORITY\\NETWORK SERVICE)", listed);

            this.Run(0, "DeleteReservations", "\"/urls=http://+:8624/;http://localhost:8625/\"");
            Assert.DoesNotContain("8624", this.Run(0, "ListReservations"));
            // Deleting a reservation that is already gone exits with 254.
            Assert.Contains("Error deleting reservation", this.Run(254, "DeleteReservations", "/urls=http://+:8624/"));
        }
    }
}
