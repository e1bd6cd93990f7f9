/*
 * Runs the remote session classes (ping, unmap, file copy, fetch, file info and the tool
 * launchers) end to end and checks what they report and what they leave on disk or in the logs.
 * Most tests build sessions and hand them to Client.Run, which starts them under the framework
 * lock and waits until each has called Finished. Results are read from Client.Reports, whose
 * entries are "reference: text", and from net.log, the tool log and the share folders that Stand
 * makes. Cancellation tests call Session.Cancel from inside a status callback, as the windows'
 * Cancel buttons do. Dispose removes the /127.0.0.x links after every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Cynotor.Ng.Zennetra.Session;
using ZENNETRA.Data;
using Xunit;

namespace Cynotor.Tests.Sessions
    {
    /// <summary>
    /// ZENNETRA's remote jobs through the Session classes and the Cynotor.Ng.Connections workers, against the
    /// stand-ins of Stand.
    /// </summary>
    public class SessionTests : IDisposable
        {
        public SessionTests()
            {
            // Calling a static member of Stand runs its static constructor before any test work.
            // That constructor writes the tool scripts, puts them and stubs/net on PATH and
            // recreates the temp folder; the returned lines are not needed here.
            Stand.ToolRuns();
            // Other tests use the net.exe stand-in too.
            Environment.SetEnvironmentVariable("NET_STANDIN_LOG", Stand.NetLog);
            }

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so the symbolic
        /// links that Share created during a test are deleted at the end of that same test.
        /// </summary>
        public void Dispose()
            {
            Stand.RemoveShares();
            }

        /// <summary>
        /// Turns the three IPing callbacks into Reports lines. Success drops its result text and
        /// records only "success", so the tests compare the sequence of statuses and nothing else.
        /// </summary>
        class PingClient : Client, IPing
            {
            void IPing.Status(object ClientReference, string status) { Report(ClientReference, "status " + status); }
            void IPing.Success(object ClientReference, string result) { Report(ClientReference, "success"); }
            void IPing.Error(object ClientReference) { Report(ClientReference, "error"); }
            }

        [Fact]
        public void PingSessionReportsStatusAndSuccess()
            {
            var client = new PingClient();
            // The constructor's first argument is the client reference that prefixes every report.
            // MaxRetries is 2 here, unlike the -1 of the continuous test below, so the session
            // ends on its own and Run can wait for Finished.
            client.Run(new Ping("127.0.0.2", client) { NameOrIpAddress = "127.0.0.2", MaxRetries = 2 });
            // Assert.Equal compares the sequences in order, so the status must come before the
            // success and no other report may appear.
            Assert.Equal(new[] { "127.0.0.2: status Pinging..", "127.0.0.2: success" }, client.Reports);
            }

        [Fact]
        public void ContinuousPingsOfThePingMonitorRunUntilCancelled()
            {
            var client = new PingClient();
            // MaxRetries -1 keeps each ping going until it is cancelled. Run would wait for
            // Finished and fail after 30 s, so Start is used instead, which returns at once.
            var pings = new[] { "127.0.0.1", "127.0.0.3" }.Select(machine => new Ping(machine, client) { NameOrIpAddress = machine, MaxRetries = -1 }).ToArray();
            client.Start(pings);
            // Each reply is a status with the round trip; the next ping follows a second later.
            Assert.True(SpinWait.SpinUntil(() => { lock (client.Reports) return client.Reports.Count(r => r.Contains(": status ping:")) >= 4; }, 10000), string.Join("; ", client.Reports));
            // What the ping window's SessionList.cancel does for its running sessions.
            lock (cynotor.ng.synchronization)
                foreach (var ping in pings)
                    ping.Cancel();
            // Each cancelled session reports "status Cancelled". The lines are sorted before
            // comparing because the two sessions may report in either order.
            Assert.Equal(new[] { "127.0.0.1: status Cancelled", "127.0.0.3: status Cancelled" }, client.Reports.Where(r => r.Contains("Cancelled")).OrderBy(r => r));
            // A continuous ping is stopped only by cancellation, so neither session may ever
            // report success.
            Assert.DoesNotContain(client.Reports, r => r.EndsWith("success"));
            }

        /// <summary>
        /// The unmap session is answered here only through Success, which records "unmapped".
        /// </summary>
        class UnmapClient : Client, IUnmapDrive
            {
            void IUnmapDrive.Success(object ClientReference) { Report(ClientReference, "unmapped"); }
            }

        /// <summary>The net use of a machine is deleted (as at close, for each host ZENNETRA opened one to).</summary>
        [Fact]
        public void UnmapDriveDeletesTheNetUse()
            {
            // The log is deleted first, so afterwards it holds only this session's net.exe call,
            // one argument per line.
            File.Delete(Stand.NetLog);
            var client = new UnmapClient();
            // "m1" only labels the reports; NameOrIpAddress is the host that appears in the net
            // use call.
            client.Run(new UnmapDrive("m1", client) { NameOrIpAddress = "127.0.0.1" });
            Assert.Equal(new[] { "m1: unmapped" }, client.Reports);
            Assert.Equal(new[] { "use", "127.0.0.1", "/delete", "/y", "--" }, File.ReadAllLines(Stand.NetLog).Select(a => a.TrimStart('\\')));
            }

        /// <summary>
        /// Serves both copy and fetch sessions through one Status handler. It stores each session's
        /// final state in Final, and it can cancel a session when a matching busy status arrives.
        /// </summary>
        class FileClient : Client, IFileCopy, IFetchFiles
            {
            /// <summary>
            /// Written from the sessions' callbacks, hence the lock. Only the two FINISHED states
            /// are stored, so a missing key means the session ended without a result.
            /// </summary>
            public readonly Dictionary<object, FileSessionStatus> Final = new Dictionary<object, FileSessionStatus>();
            /// <summary>The start of a busy status at which the session is cancelled, as the window's Cancel button does.</summary>
            public string CancelAt;

            /// <summary>
            /// SystemReference is cast to Session so that the session can be cancelled from inside
            /// its own status callback.
            /// </summary>
            void Status(object SystemReference, object ClientReference, string status, FileSessionStatus state)
                {
                // CancelAt is matched as a prefix and only on BUSY. For example, a BUSY "Copying
                // file app.log" cancels the session, but a FINISHED status with the same text
                // would not.
                if (CancelAt != null && status.StartsWith(CancelAt) && state == FileSessionStatus.BUSY)
                    ((Session)SystemReference).Cancel();
                if (state == FileSessionStatus.FINISHED_SUCCESS || state == FileSessionStatus.FINISHED_FAILED)
                    lock (Final)
                        Final[ClientReference] = state;
                }

            void IFileCopy.Status(object SystemReference, object ClientReference, string status, FileSessionStatus state) { Status(SystemReference, ClientReference, status, state); }
            void IFileCopy.Error(object SystemReference, object ClientReference, string error) { Report(ClientReference, error); }
            /// <summary>
            /// Progress is ignored; these tests look only at final states, errors and file counts.
            /// </summary>
            void IFileCopy.Progress(object SystemReference, object ClientReference) { }
            void IFetchFiles.Status(object SystemReference, object ClientReference, string status, FileSessionStatus state) { Status(SystemReference, ClientReference, status, state); }
            void IFetchFiles.Error(object SystemReference, object ClientReference, string error) { Report(ClientReference, error); }
            void IFetchFiles.Progress(object SystemReference, object ClientReference) { }
            void IFetchFiles.GetFileListStatus(object SystemReference, object ClientReference, List<FetchFiles.FileToCopy> Files) { Report(ClientReference, Files.Count + " to fetch"); }
            }

        [Fact]
        public void FilesAreCopiedToAndFetchedFromSeveralMachinesInParallel()
            {
            string[] machines = { "127.0.0.2", "127.0.0.3", "127.0.0.4" };
            string source = Path.Combine(Stand.Dir, "app.config");
            File.WriteAllText(source, "setting=1");
            var client = new FileClient();
            var list = new List<Session>();
            foreach (string machine in machines)
                {
                // Share creates the machine's C$ folder under Stand.Dir and links /machine to it,
                // so \\machine\C$ paths land there.
                string share = Stand.Share(machine);
                Directory.CreateDirectory(Path.Combine(share, "logs"));
                File.WriteAllText(Path.Combine(share, "logs", "app.log"), machine);
                // app.txt is there so that the "*.log" filter of the fetch below has something to
                // leave out.
                File.WriteAllText(Path.Combine(share, "logs", "app.txt"), "not fetched");
                // The machine name is the client reference, so Final and Reports are keyed by it.
                var copy = new FileCopy(client, machine);
                copy.SetCredentials("admin", "");
                // The directory item has no Source and is listed ahead of the file that goes into
                // it.
                copy.FilesToCopy.Add(new FileCopy.FileToCopy() { Destination = @"\\" + machine + @"\C$\deploy", RelativePath = "deploy", IsDirectory = true });
                copy.FilesToCopy.Add(new FileCopy.FileToCopy() { Source = source, Destination = @"\\" + machine + @"\C$\deploy\app.config", RelativePath = @"deploy\app.config" });
                list.Add(copy);
                }
            // The three sessions start together with ids 1 to 3, and Run returns only after all
            // three have called Finished.
            client.Run(list.ToArray());
            foreach (string machine in machines)
                {
                Assert.Equal(FileSessionStatus.FINISHED_SUCCESS, client.Final[machine]);
                // The copy is checked in the real folder under Stand.Dir that the /machine link
                // points to.
                Assert.Equal("setting=1", File.ReadAllText(Path.Combine(Stand.Dir, machine, "C$", "deploy", "app.config")));
                }

            // A new client, so Final and Reports hold only the fetch results.
            client = new FileClient();
            list.Clear();
            foreach (string machine in machines)
                {
                string destination = Path.Combine(Stand.Dir, "fetched", machine);
                Directory.CreateDirectory(destination);
                // Each fetch reads its own machine's logs folder into its own destination, so the
                // three results can be told apart.
                list.Add(new FetchFiles(client, machine) { RemoteAddress = machine, Path = @"\\" + machine + @"\C$\logs", Destination = destination, Filter = "*.log" });
                }
            client.Run(list.ToArray());
            foreach (string machine in machines)
                {
                Assert.Equal(FileSessionStatus.FINISHED_SUCCESS, client.Final[machine]);
                Assert.Contains(machine + ": 1 to fetch", client.Reports);
                // Only app.log arrives, because app.txt does not match "*.log".
                Assert.Equal(new[] { "app.log" }, Directory.GetFiles(Path.Combine(Stand.Dir, "fetched", machine)).Select(Path.GetFileName));
                // The content is the machine name written above, which shows that each fetch read
                // its own share.
                Assert.Equal(machine, File.ReadAllText(Path.Combine(Stand.Dir, "fetched", machine, "app.log")));
                }
            }

        /// <summary>A fetch cancelled while it copies still deletes its net use to the machine, and then ends without a result.</summary>
        [Fact]
        public void CancelledFetchUnmapsTheShareAndEnds()
            {
            string machine = "127.0.0.9";
            Directory.CreateDirectory(Path.Combine(Stand.Share(machine), "logs"));
            File.WriteAllText(Path.Combine(Stand.Share(machine), "logs", "app.log"), machine);
            string destination = Path.Combine(Stand.Dir, "fetched", machine);
            Directory.CreateDirectory(destination);
            File.Delete(Stand.NetLog);
            // The session is cancelled at the first BUSY status that starts with "Copying file",
            // which comes while the file is being copied.
            var client = new FileClient() { CancelAt = "Copying file" };
            client.Run(new FetchFiles(client, machine) { RemoteAddress = machine, Path = @"\\" + machine + @"\C$\logs", Destination = destination, Filter = "*.log" });
            // The log holds exactly one call, the delete for this machine, so the cancelled
            // session still unmapped the share.
            Assert.Equal(new[] { "use", machine, "/delete", "/y", "--" }, File.ReadAllLines(Stand.NetLog).Select(a => a.TrimStart('\\')));
            // No final state was stored, although Run saw the session call Finished; the cancelled
            // session ends without a FINISHED status.
            Assert.False(client.Final.ContainsKey(machine));
            }

        /// <summary>The same for a copy cancelled while it copies.</summary>
        [Fact]
        public void CancelledCopyUnmapsTheShareAndEnds()
            {
            string machine = "127.0.0.10";
            // The share exists with no deploy folder, and the file goes straight into C$.
            Directory.CreateDirectory(Stand.Share(machine));
            string source = Path.Combine(Stand.Dir, "cancelled.config");
            File.WriteAllText(source, "setting=1");
            File.Delete(Stand.NetLog);
            var client = new FileClient() { CancelAt = "Copying file" };
            var copy = new FileCopy(client, machine);
            copy.FilesToCopy.Add(new FileCopy.FileToCopy() { Source = source, Destination = @"\\" + machine + @"\C$\app.config", RelativePath = "app.config" });
            client.Run(copy);
            // As for the fetch: the only net.exe call after the cancel is the delete for this
            // machine.
            Assert.Equal(new[] { "use", machine, "/delete", "/y", "--" }, File.ReadAllLines(Stand.NetLog).Select(a => a.TrimStart('\\')));
            Assert.False(client.Final.ContainsKey(machine));
            }

        [Fact]
        public void CopyWithoutOverwriteReportsWhatExistsAndLeavesIt()
            {
            string machine = "127.0.0.8";
            string deploy = Path.Combine(Stand.Share(machine), "deploy");
            Directory.CreateDirectory(deploy);
            // An existing file with different content shows whether the copy overwrote it.
            File.WriteAllText(Path.Combine(deploy, "app.config"), "old");
            string source = Path.Combine(Stand.Dir, "new.config");
            File.WriteAllText(source, "new");
            // The order matters: the false run must find "old" untouched, and only then does the
            // true run replace it with "new".
            foreach (bool overwrite in new[] { false, true })
                {
                var client = new FileClient();
                var copy = new FileCopy(client, machine) { OverwriteFiles = overwrite };
                copy.FilesToCopy.Add(new FileCopy.FileToCopy() { Destination = @"\\" + machine + @"\C$\deploy", RelativePath = "deploy", IsDirectory = true });
                copy.FilesToCopy.Add(new FileCopy.FileToCopy() { Source = source, Destination = @"\\" + machine + @"\C$\deploy\app.config", RelativePath = @"deploy\app.config" });
                client.Run(copy);
                // Failed items are reported and skipped; the session still ends normally.
                Assert.Equal(FileSessionStatus.FINISHED_SUCCESS, client.Final[machine]);
                Assert.Equal(overwrite ? new string[0] : new[] { machine + ": Directory already exists", machine + ": File already exists" }, client.Reports.Where(r => r.StartsWith(machine)));
                // Without overwrite the file keeps "old"; with overwrite it holds the source's
                // "new".
                Assert.Equal(overwrite ? "new" : "old", File.ReadAllText(Path.Combine(deploy, "app.config")));
                }
            }

        /// <summary>
        /// Collects file info results and errors, and can cancel a given session on one exact
        /// status text.
        /// </summary>
        class FileInfoClient : Client, IGetFileInfo
            {
            /// <summary>
            /// Filled from session callbacks, hence the lock. The test sorts it afterwards, which
            /// needs FileInfoEx to be comparable.
            /// </summary>
            public readonly List<FileInfoEx> Results = new List<FileInfoEx>();
            /// <summary>The session to cancel at the status CancelAt, as the file info window's Cancel does.</summary>
            public Session CancelOn;
            public string CancelAt;
            /// <summary>
            /// The status text is compared exactly, not as a prefix as in FileClient. CancelOn must
            /// be set whenever a status can equal CancelAt.
            /// </summary>
            void IGetFileInfo.Status(object ClientReference, Status status) { if (status.status == CancelAt) CancelOn.Cancel(); }
            void IGetFileInfo.Error(object ClientReference, string error) { Report(ClientReference, error); }
            void IGetFileInfo.Success(object ClientReference, FileInfoEx result) { lock (Results) Results.Add(result); }
            }

        [Fact]
        public void FileInfoOfOneFileIsReadOnEachMachineForComparison()
            {
            string[] machines = { "127.0.0.5", "127.0.0.6", "127.0.0.7" };
            string file = @"C$\Opentsp\bin\pControl.exe";
            var client = new FileInfoClient();
            var list = new List<Session>();
            foreach (string machine in machines)
                {
                string bin = Path.Combine(Stand.Share(machine), "Opentsp", "bin");
                Directory.CreateDirectory(bin);
                if (machine != "127.0.0.7")
                    File.WriteAllText(Path.Combine(bin, "pControl.exe"), machine == "127.0.0.5" ? "v1" : "v1.1");
                // file is relative to the machine and starts with the share name C$.
                list.Add(new GetFileInfo(machine, client) { NameOrIpAddress = machine, file = file, username = "admin", password = "" });
                }
            client.Run(list.ToArray());
            // Sorted back into the order of the machines by session id; the third has no such file.
            client.Results.Sort();
            Assert.Equal(new[] { "127.0.0.5", "127.0.0.6" }, client.Results.Select(r => r.ip));
            // Length is the file size: "v1" is 2 bytes and "v1.1" is 4, which tells the two
            // machines' files apart.
            Assert.Equal(new long[] { 2, 4 }, client.Results.Select(r => r.info.Length));
            Assert.Contains("127.0.0.7: File does not exist", client.Reports);
            }

        /// <summary>A file info job cancelled once the share is mapped still deletes its net use to the machine.</summary>
        [Fact]
        public void CancelledFileInfoUnmapsTheShare()
            {
            string machine = "127.0.0.11";
            File.WriteAllText(Path.Combine(Stand.Share(machine), "app.config"), "setting=1");
            File.Delete(Stand.NetLog);
            // The status text is matched exactly as the session sends it.
            var client = new FileInfoClient() { CancelAt = "Aquiring file information" };
            client.CancelOn = new GetFileInfo(machine, client) { NameOrIpAddress = machine, file = @"C$\app.config", username = "admin", password = "" };
            // Start returns without waiting for Finished. The test waits for the unmap in net.log
            // instead.
            client.Start(client.CancelOn);
            // Polls for up to 10 s until net.exe has logged a /delete.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(Stand.NetLog) && File.ReadAllText(Stand.NetLog).Contains("/delete"), 10000), "the share stayed mapped");
            }

        /// <summary>
        /// One client for all five launchers. Each interface has only an Error callback, and each
        /// error goes into Reports.
        /// </summary>
        class ToolClient : Client, ISSH, ITelnet, IVNC, IWinSCP, ISinglePowerShell
            {
            void ISSH.Error(object ClientReference, string error) { Report(ClientReference, error); }
            void ITelnet.Error(object ClientReference, string error) { Report(ClientReference, error); }
            void IVNC.Error(object ClientReference, string error) { Report(ClientReference, error); }
            void IWinSCP.Error(object ClientReference, string error) { Report(ClientReference, error); }
            void ISinglePowerShell.Error(object ClientReference, string error) { Report(ClientReference, error); }
            }

        [Fact]
        public void ToolsAreStartedWithCommandLinesBuiltFromTheMachine()
            {
            var client = new ToolClient();
            // The log holds the runs of earlier tests too: only the five of this one count.
            int earlier = Stand.ToolRuns().Length;
            // The five launchers share the reference "m1" and start together. Each tool location
            // points at a script in Stand's bin folder.
            client.Run(
                new SSH("m1", client) { NameOrIpAddress = "127.0.0.1", username = "root", password = "p w", puttylocation = Stand.Tool("putty.exe") },
                new Telnet("m1", client) { NameOrIpAddress = "127.0.0.1", puttylocation = Stand.Tool("putty.exe") },
                new VNC("m1", client) { NameOrIpAddress = "127.0.0.1", password = "", vnclocation = Stand.Tool("vncviewer.exe") },
                new WinSCP("m1", client) { NameOrIpAddress = "localhost", username = "root", password = "p@ss", winscplocation = Stand.Tool("WinSCP.exe") },
                new SinglePowerShell("m1", client) { NameOrIpAddress = "127.0.0.1", username = "dom\\admin", password = "secret" });
            // A launch that failed would have reported an error, so the list must be empty.
            Assert.Empty(client.Reports);
            // The tools run on their own, so the test waits up to 5 s for five new log lines.
            Assert.True(SpinWait.SpinUntil(() => Stand.ToolRuns().Length >= earlier + 5, 5000));
            // Skipping the earlier lines leaves only this test's runs.
            string[] runs = Stand.ToolRuns().Skip(earlier).ToArray();
            // The passwords of PuTTY and WinSCP are handed over in files, not on the command line, and each file is
            // removed once its tool has exited.
            string ssh = runs.Single(r => r.StartsWith("putty.exe|-ssh|"));
            Assert.StartsWith("putty.exe|-ssh|root@127.0.0.1|-pwfile|", ssh);
            string sshPassword = ssh.Split('|')[4];
            // Seen holds the copy the script made while the file still existed; by now the
            // original may already be gone.
            Assert.Equal("p w", File.ReadAllText(Path.Combine(Stand.Seen, Path.GetFileName(sshPassword))));
            // Waits for the launcher to delete the original file after the tool has exited.
            Assert.True(SpinWait.SpinUntil(() => !File.Exists(sshPassword), 5000), sshPassword + " is left behind");
            Assert.Contains("putty.exe|-telnet|127.0.0.1", runs);
            string winscp = runs.Single(r => r.StartsWith("WinSCP.exe|"));
            Assert.StartsWith("WinSCP.exe|/passwordsfromfiles|scp://root:", winscp);
            Assert.EndsWith("@localhost.corp.example:22", winscp);
            string winscpPassword = Uri.UnescapeDataString(winscp.Substring(0, winscp.LastIndexOf('@')).Split(':').Last());
            Assert.Equal("p@ss", File.ReadAllText(Path.Combine(Stand.Seen, Path.GetFileName(winscpPassword))));
            Assert.True(SpinWait.SpinUntil(() => !File.Exists(winscpPassword), 5000), winscpPassword + " is left behind");
            // The logged line is vncviewer.exe|-config|file, so index 2 is the configuration file.
            string vnc = runs.Single(r => r.StartsWith("vncviewer.exe|-config|")).Split('|')[2];
            Assert.Contains("host=127.0.0.1", File.ReadAllText(Path.Combine(Stand.Seen, Path.GetFileName(vnc))));
            // The file holds the password, so it is removed once the viewer has exited.
            Assert.True(SpinWait.SpinUntil(() => !File.Exists(vnc), 5000), vnc + " is left behind");
            // Exactly one powershell.exe run may appear among this test's lines.
            string ps = runs.Single(r => r.StartsWith("powershell.exe|"));
            // Mono splits the command line as a shell does, so the single quotes PowerShell would see are gone here.
            Assert.Contains("|-NoExit|–Command|Enter-PSSession|-ComputerName|127.0.0.1|-Credential|", ps);
            // The password is handed over in PowerShell's environment.
            Assert.Contains("@(dom\\admin,(ConvertTo-SecureString|-String|$env:SessionPassword|-AsPlainText|-Force)))", ps);
            // The password must not appear anywhere on the command line.
            Assert.DoesNotContain("secret", ps);
            }

        /// <summary>A PowerShell window that cannot be started is reported and its session ends.</summary>
        [Fact]
        public void PowerShellThatCannotStartIsReportedAndEnds()
            {
            var client = new ToolClient();
            string tool = Stand.Tool("powershell.exe");
            // Renaming the powershell.exe script makes starting the PowerShell window fail.
            File.Move(tool, tool + ".away");
            try
                {
                client.Run(new SinglePowerShell("m1", client) { NameOrIpAddress = "127.0.0.1", username = "admin", password = "secret" });
                }
            finally
                {
                // The script is restored in finally, so later tests still find it even when Run
                // fails.
                File.Move(tool + ".away", tool);
                }
            // Exactly one report with the fixed text "PowerShell error", and Run returned, so the
            // failed session still called Finished.
            Assert.Equal(new[] { "m1: PowerShell error" }, client.Reports);
            }
        }
    }
