/*
 * Tests the portal's terminal-server status and logoff jobs against a PControlAgent started on
 * port 15020, and the RemoteDesktop connection that writes an .rdp file and launches mstsc. The
 * class is the callback target of all three. Every callback goes through Answer, which stores a
 * text and sets an event that Wait consumes and resets. This lets one test issue several requests
 * in a row. The agent's Sessions list is shared with the agent and is changed only under a lock on
 * itself.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using ZENNETRA.Portal.PControl;
using Xunit;

namespace Cynotor.Tests.Sessions
    {
    /// <summary>
    /// The RDP job's portal part and its .rdp file: who is connected, asked of the PControl agent (stand-in in
    /// stubs/PControlAgent, on the port that App.config's PControlPort names), the user logged off through it, and
    /// the connection file written for mstsc.
    /// </summary>
    public class RdpTests : IGetTerminalServerStatus, ILogoffTerminalServerSession, Cynotor.Ng.Connections.IRemoteDesktop
        {
        /// <summary>
        /// Static and started once in the static constructor, so one agent serves every test of the
        /// class.
        /// </summary>
        static readonly PControlAgent.PControlAgent agent = new PControlAgent.PControlAgent();

        static RdpTests()
            {
            Framework.Start();
            agent.Start(15020);
            }

        readonly ManualResetEventSlim answered = new ManualResetEventSlim();
        string answer;

        void IGetTerminalServerStatus.Failed(object systemReference, object clientReference) { Answer("failed"); }
        void IGetTerminalServerStatus.SuccessNoRemoteSession(object systemReference, object clientReference) { Answer("nobody"); }
        /// <summary>
        /// Joined into one space-separated line, so a single assertion covers the user, client
        /// name, address and session id.
        /// </summary>
        void IGetTerminalServerStatus.SuccessRemoteSession(object systemReference, object clientReference, string username, string clientname, string clientaddress, uint sessionID)
            {
            Answer(string.Join(" ", username, clientname, clientaddress, sessionID));
            }
        void ILogoffTerminalServerSession.Failed(object systemReference, object clientReference) { Answer("logoff failed"); }
        void ILogoffTerminalServerSession.Success(object systemReference, object clientReference) { Answer("logged off"); }
        void Cynotor.Ng.Connections.IRemoteDesktop.IRemoteDesktop_Done(string status) { Answer(status); }

        void Answer(string text)
            {
            answer = text;
            answered.Set();
            }

        /// <summary>
        /// Waits up to 15 s for a callback, then resets the event so the next request's answer can
        /// be told apart.
        /// </summary>
        string Wait()
            {
            Assert.True(answered.Wait(15000), "no answer from the PControl agent");
            answered.Reset();
            return answer;
            }

        [Fact]
        public void ConnectedUserIsFoundAndLoggedOffThroughThePControlAgent()
            {
            // Seeds the agent with one session, id 3, which the logoff below names.
            lock (agent.Sessions)
                agent.Sessions.Add(new PControlAgent.TerminalServerSession() { SessionId = 3, Username = "jdoe", ClientName = "client7.example", ClientAddress = IPAddress.Parse("10.1.2.3") });
            object reference;
            // The machine's own name is replaced by the PControlAddress setting.
            lock (cynotor.ng.synchronization)
                GetTerminalServerStatus.Start(this, null, out reference, "rdp-host.example");
            Assert.Equal("jdoe client7.example 10.1.2.3 3", Wait());

            // Logging off session 3 has to empty the agent's list, after which a new status query
            // reports that nobody is connected.
            lock (cynotor.ng.synchronization)
                LogoffTerminalServerSession.Start(this, null, out reference, "rdp-host.example", 3);
            Assert.Equal("logged off", Wait());
            lock (agent.Sessions)
                Assert.Empty(agent.Sessions);

            lock (cynotor.ng.synchronization)
                GetTerminalServerStatus.Start(this, null, out reference, "rdp-host.example");
            Assert.Equal("nobody", Wait());
            }

        [Fact]
        public void RemoteDesktopWritesTheRdpFileAndStartsMstsc()
            {
            Stand.ToolRuns();
            // Windowed at 1280×800, which the .rdp file has to carry as screen mode 1 and
            // desktopwidth 1280.
            ZENNETRA.Data.ZENNETRAOptions.GUIOptions = new ZENNETRA.Data.IFMGUIOptions() { IsFullScreen = false, resWidth = 1280, resHeight = 800 };
            // A machine name that resolves is connected by name in windowed mode.
            new Cynotor.Ng.Connections.RemoteDesktop().Start("localhost", "127.0.0.1", "admin", "secret", System.Windows.Forms.Screen.PrimaryScreen, this);
            Assert.Equal("ok", Wait());
            // Polls up to 5 s for a recorded mstsc.exe run. Each record is the tool name, a |, and
            // the argument, here the path of the .rdp file.
            Assert.True(SpinWait.SpinUntil(() => Stand.ToolRuns().Any(r => r.StartsWith("mstsc.exe|")), 5000));
            string run = Stand.ToolRuns().Last(r => r.StartsWith("mstsc.exe|"));
            string[] rdp = File.ReadAllLines(run.Split('|')[1]);
            Assert.Contains("full address:s:localhost", rdp);
            Assert.Contains("screen mode id:i:1", rdp);
            Assert.Contains("desktopwidth:i:1280", rdp);
            Assert.Contains("username:s:admin", rdp);
            // The password line carries an encrypted value after its prefix. Decrypting it with
            // the same DataProtection class has to give back the password passed to Start.
            string password = rdp.Single(l => l.StartsWith("password 51:b:")).Substring("password 51:b:".Length);
            Assert.Equal("secret", ZENNETRA.RDP.DataProtection.Decrypt(password));
            }
        }
    }
