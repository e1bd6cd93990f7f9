/*
 * Runs NetUseHub's net use and delete jobs against the net script in stubs/net, which is put first
 * on PATH. NET_STANDIN_LOG names the file where the script writes its arguments, and
 * NET_STANDIN_UNREACHABLE names the host that fails with an exit code. The test class is its own
 * callback target: every callback stores a result string and sets done. Use, and the tests that
 * call Start directly, block on done with a timeout.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;
using ZENNETRA.Core;

namespace Cynotor.Tests.NetUse
    {
    /// <summary>
    /// 001_Core net use through NetUseHub, against the net.exe stand-in in stubs/net.
    /// </summary>
    public class NetUseTests : INetUse, IDeleteNetUse
        {
        private readonly ManualResetEvent done = new ManualResetEvent(false);
        private string result;
        private readonly string log = Path.GetTempFileName();

        /// <summary>
        /// The StartsWith check keeps repeated constructions, one per test, from prepending
        /// stubs/net to PATH again and again.
        /// </summary>
        public NetUseTests()
            {
            Framework.Start();
            string path = Environment.GetEnvironmentVariable("PATH");
            string stub = Framework.RepoPath("stubs/net");
            if (!path.StartsWith(stub))
                Environment.SetEnvironmentVariable("PATH", stub + Path.PathSeparator + path);
            Environment.SetEnvironmentVariable("NET_STANDIN_LOG", log);
            Environment.SetEnvironmentVariable("NET_STANDIN_UNREACHABLE", "down");
            }

        public void INetUseSuccess() { result = "ok"; done.Set(); }
        public void INetUseError(string error) { result = error; done.Set(); }
        public void IDeleteNetUseSuccess() { result = "deleted"; done.Set(); }
        public void IDeleteNetUseError(string error) { result = error; done.Set(); }

        /// <summary>
        /// Starts a net use and waits up to 10 s. done stays set afterwards, so a test making
        /// several calls has to Reset it in between.
        /// </summary>
        private string Use(string host, string user, string password)
            {
            object reference;
            NetUseHub.NetUseRegistry.netuse.Start(this, null, out reference, host, user, password);
            Assert.True(done.WaitOne(10000));
            return result;
            }

        [Fact]
        public void NetUseReportsSuccessAndExitCodeErrors()
            {
            Assert.Equal("ok", Use("host1", "user", "secret"));
            done.Reset();
            Assert.Equal("ok", Use("host1", null, null));
            done.Reset();
            // A failing net run comes back through INetUseError with its exit code in the text.
            Assert.Contains("exitcode 2", Use("down", "user", "secret"));
            Assert.Contains("/user:user", File.ReadAllText(log));
            }

        [Fact]
        public void QuotesAndTrailingBackslashesStayOneArgumentEach()
            {
            // The user name holds a backslash and a quote, and the password holds a space and ends
            // in a backslash. The logged lines show that each still arrived as a single, unchanged
            // argument.
            Use("host2", "dom\\us\"er", "pa ss\\");
            string[] args = File.ReadAllLines(log);
            // Mono reads "\\host" as \host, Windows keeps both backslashes; net.exe takes either.
            Assert.Equal(new[] { "use", "host2", "/user:dom\\us\"er", "pa ss\\", "--" }, new[] { args[0], args[1].TrimStart('\\'), args[2], args[3], args[4] });
            }

        [Fact]
        public void CancelSuppressesTheCallback()
            {
            object reference;
            // The answer is given under the framework lock, so the Cancel comes first.
            lock (cynotor.ng.synchronization)
                {
                NetUseHub.NetUseRegistry.netuse.Start(this, null, out reference, "host4", null, null);
                NetUseHub.NetUseRegistry.netuse.Cancel(reference);
                }
            // With the Cancel in place, no callback may arrive within 4 s.
            Assert.False(done.WaitOne(4000));
            }

        [Fact]
        public void DeleteReportsSuccess()
            {
            object reference;
            NetUseHub.NetUseRegistry.deltenetuse.Start(this, null, out reference, "host5");
            Assert.True(done.WaitOne(10000));
            Assert.Equal("deleted", result);
            Assert.Contains("/delete", File.ReadAllText(log));
            }
        }
    }
