/*
 * Tests framework start and stop, the crash marker, and the log and trace files. Start/stop runs
 * each static helper in a new AppDomain on its own thread. The helper leaves its values as one
 * "|"-separated string under "result", which the test splits by position. The log and trace tests
 * use the shared framework, write lines tagged with a fresh marker, and poll the files until the
 * expected line appears.
 */
using System;
using System.IO;
using System.Threading;
using Cynotor.Ng.LogTrace;
using Xunit;

namespace Cynotor.Tests.Core
    {
    /// <summary>
    /// Framework start and stop, log and trace files. Start/stop runs in an AppDomain of its own, so the shared
    /// framework of the other tests stays up.
    /// </summary>
    public class CoreFrameworkTests
        {
        /// <summary>
        /// Runs a static method in a new AppDomain (on a thread, so a hang fails the test) and returns what it stored
        /// under "result".
        /// </summary>
        private static string RunInOwnDomain(CrossAppDomainDelegate action, int timeoutSeconds = 60)
            {
            // The new domain loads from the test's base directory so it finds the same assemblies.
            var domain = AppDomain.CreateDomain("core-" + action.Method.Name, null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            Exception failure = null;
            // An exception in the callback is kept and asserted null below rather than lost on the
            // worker thread.
            var thread = new Thread(() => { try { domain.DoCallBack(action); } catch (Exception e) { failure = e; } });
            thread.Start();
            Assert.True(thread.Join(timeoutSeconds * 1000), action.Method.Name + " did not return");
            Assert.Null(failure);
            // The result is read before the domain is unloaded, since its data cannot be read
            // afterwards; errors while unloading are ignored.
            string result = (string)domain.GetData("result");
            try { AppDomain.Unload(domain); } catch (Exception) { }
            return result;
            }

        private static void SwitchServersOff()
            {
            // These parameters are set before InitCynotorFramework, which each helper calls right
            // after.
            cynotor.InitParameters.ConnectToLSR = false;
            cynotor.InitParameters.ConnectToManagementService = false;
            cynotor.InitParameters.RegisterWithVersionServer = false;
            cynotor.InitParameters.AllowDuplicateInstancesToStart = true;
            }

        /// <summary>
        /// Polls every 100 ms, for example 50 tries over the default 5000 ms. It returns the last
        /// content read even if text never showed, so the caller's Contains checks report what was
        /// there.
        /// </summary>
        private static string WaitForFile(string path, string text, int timeoutMs = 5000)
            {
            string content = "";
            for (int waited = 0; waited < timeoutMs; waited += 100)
                {
                if (File.Exists(path))
                    {
                    // FileShare.ReadWrite and Delete let the file be read while the framework
                    // still holds it open.
                    using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                        content = reader.ReadToEnd();
                    if (content.Contains(text))
                        break;
                    }
                Thread.Sleep(100);
                }
            return content;
            }

        private static void StartAndExit()
            {
            SwitchServersOff();
            // Name "CoreStartStop", instance "ab", version 1, 2, 3; the test expects "1.02 build
            // 003", instance number 195 (97 + 98 for 'a' and 'b') and the log file
            // CoreStartStop[ab].log in the current directory.
            bool started = cynotor.InitCynotorFramework("CoreStartStop", "ab", 1, 2, 3);
            // Read while the framework is still running, before the exit below.
            string identity = string.Format("{0}|{1}|{2}", cynotor.ng.ApplicationVersion, cynotor.ng.ApplicationInstanceNumber, cynotor.ng.logtrace.LogFilename);
            cynotor.ExitCynotorFramework();
            // The result reads "started|version|instance number|log file name", split into indexes
            // 0 to 3 by the test.
            AppDomain.CurrentDomain.SetData("result", started + "|" + identity);
            }

        [Fact]
        public void StartAndExit_AsAppOnStartup_StartsAndStopsCleanly()
            {
            // Deleting the earlier log makes sure the lines checked below come from this run.
            File.Delete(Path.Combine(Directory.GetCurrentDirectory(), "CoreStartStop[ab].log"));

            string[] result = RunInOwnDomain(StartAndExit).Split('|');

            Assert.Equal("True", result[0]);
            // Minor and build are zero-padded; a non-numeric instance is the sum of its character codes.
            Assert.Equal("1.02 build 003", result[1]);
            Assert.Equal("195", result[2]);
            Assert.Equal(Path.Combine(Directory.GetCurrentDirectory(), "CoreStartStop[ab].log"), result[3]);
            // Waiting for the stop line means the whole run has been written.
            string log = WaitForFile(result[3], "Stopped NG Framework");
            Assert.Contains("C# NG Framework started", log);
            Assert.Contains("*** Stopped NG Framework for CoreStartStop[ab] v1.02 build 003 ***", log);
            }

        private static void StartAfterCrash()
            {
            // The start without arguments is used here, because only that start looks for the
            // crash marker.
            SwitchServersOff();
            // Only the start that takes name and version from the program looks for a crash marker.
            cynotor.InitCynotorFramework();
            // The registry key path is built from the name and instance the framework chose, so
            // the test can create exactly the key it looks for.
            string result = string.Format(@"Software\Ng\cynotor.ng.framework\crashed\{0}[{1}]|{2}", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance, cynotor.ng.IsStartedAfterCrash);
            cynotor.ExitCynotorFramework();
            AppDomain.CurrentDomain.SetData("result", result);
            }

        [Fact]
        public void Start_AfterACrashMarker_ReportsItOnce()
            {
            string[] first = RunInOwnDomain(StartAfterCrash).Split('|');
            // With no marker key present, the first start reports no crash.
            Assert.Equal("False", first[1]);
            // The crash handler leaves this key behind; the next start reads and removes it.
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(first[0]).Close();

            // The second start sees the key, reports True and removes it, so the key must be gone
            // afterwards.
            Assert.Equal(first[0] + "|True", RunInOwnDomain(StartAfterCrash));
            Assert.Null(Microsoft.Win32.Registry.CurrentUser.OpenSubKey(first[0]));
            }

        [Fact]
        public void LogAndTrace_WriteTheirFiles_TraceFollowsThePartSwitch()
            {
            Framework.Start();
            // A fresh marker keeps lines from earlier runs in the same files from matching.
            string marker = Guid.NewGuid().ToString("N");
            lock (cynotor.ng.synchronization)
                {
                // Order: log with trace on, trace on, trace switched off, trace while off, trace
                // switched on again. The log gets only the Log line; the trace gets the Log line
                // plus the "on" and "again" lines but not "off".
                Trace.Enable(ApplicationPart.Application, true);
                cynotor.ng.logtrace.Log("log {0}", marker);
                cynotor.ng.logtrace.Trace("on {0}", marker);
                Trace.Enable(ApplicationPart.Application, false);
                Assert.False(Trace.Enabled(ApplicationPart.Application, 0));
                cynotor.ng.logtrace.Trace("off {0}", marker);
                Trace.Enable(ApplicationPart.Application, true);
                cynotor.ng.logtrace.Trace("again {0}", marker);
                }

            string log = WaitForFile(cynotor.ng.logtrace.LogFilename, "log " + marker);
            // "again" is the last line written, so waiting for it covers the earlier lines in the
            // trace.
            string trace = WaitForFile(cynotor.ng.logtrace.TraceFilename, "again " + marker);
            Assert.Contains("log " + marker, log);
            Assert.DoesNotContain("on " + marker, log);
            Assert.Contains("log " + marker, trace);
            Assert.Contains("on " + marker, trace);
            Assert.DoesNotContain("off " + marker, trace);
            Assert.Contains("again " + marker, trace);
            }

        [Fact]
        public void FunctionEntry_TracesTheCallerAndIndentsItsLines()
            {
            Framework.Start();
            string marker = Guid.NewGuid().ToString("N");
            lock (cynotor.ng.synchronization)
                {
                Trace.Enable(ApplicationPart.Application, true);
                // The returned object closes the function's trace scope when the using block ends;
                // the trace line inside falls within that scope.
                using (CLogTrace.FunctionEntry(0))
                    {
                    cynotor.ng.logtrace.Trace("inside {0}", marker);
                    }
                }

            // In the pattern, \1 repeats the entry line's indentation, so the inside line must
            // carry the same indentation plus two more spaces.
            string trace = WaitForFile(cynotor.ng.logtrace.TraceFilename, "inside " + marker);
            // The entry line names the calling method; the lines inside it are indented one level deeper.
            Assert.Matches(@"\] ( *)Cynotor\.Tests\.Core\.CoreFrameworkTests:FunctionEntry_TracesTheCallerAndIndentsItsLines\r?\n.*\] \1  inside " + marker, trace);
            }
        }
    }
