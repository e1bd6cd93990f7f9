using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Cynotor.Ng.Zennetra.Session;

namespace Cynotor.Tests.Sessions
    {
    /// <summary>
    /// What the ZENNETRA jobs reach off Windows: fake tool executables (putty, vncviewer, WinSCP, powershell, mstsc,
    /// explorer) that log their arguments and copy the files they are given into Seen (also the password file that
    /// stands in an scp:// URL in the password's place, its slashes escaped), the net.exe stand-in
    /// (stubs/net) on PATH, and "machines" 127.0.0.x whose admin shares \\127.0.0.x\C$ are local folders (with
    /// MONO_IOMAP=all the path is /127.0.0.x/C$, a link to a temp folder).
    /// </summary>
    public static class Stand
        {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "zennetra-sessions");
        public static readonly string ToolLog = Path.Combine(Dir, "tools.log");
        public static readonly string NetLog = Path.Combine(Dir, "net.log");
        /// <summary>Copies of the files the fake tools were given, as they read them.</summary>
        public static readonly string Seen = Path.Combine(Dir, "seen");

        static Stand()
            {
            Framework.Start();
            if (Directory.Exists(Dir))
                Directory.Delete(Dir, true);
            Directory.CreateDirectory(Path.Combine(Dir, "bin"));
            Directory.CreateDirectory(Seen);
            foreach (string tool in new[] { "putty.exe", "vncviewer.exe", "WinSCP.exe", "powershell.exe", "mstsc.exe", "explorer.exe" })
                {
                string file = Path.Combine(Dir, "bin", tool);
                File.WriteAllText(file, "#!/bin/sh\nline=\"$(basename \"$0\")\"; for a in \"$@\"; do line=\"$line|$a\"; [ -f \"$a\" ] && cp \"$a\" '" + Seen + "'; case \"$a\" in scp://*) f=\"$(printf '%s' \"${a#scp://*:}\" | sed 's/@[^@]*$//; s/%2F/\\//g')\"; [ -f \"$f\" ] && cp \"$f\" '" + Seen + "';; esac; done; printf '%s\\n' \"$line\" >> '" + ToolLog + "'\n");
                Process.Start("chmod", "+x " + file).WaitForExit();
                }
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Dir, "bin") + Path.PathSeparator + Framework.RepoPath("stubs/net") + Path.PathSeparator + path);
            Environment.SetEnvironmentVariable("NET_STANDIN_LOG", NetLog);
            }

        /// <summary>Removes the links /127.0.0.x made by Share.</summary>
        public static void RemoveShares()
            {
            lock (links)
                {
                foreach (string link in links)
                    Process.Start("rm", "-f " + link).WaitForExit();
                links.Clear();
                }
            }

        static readonly List<string> links = new List<string>();

        public static string Tool(string name)
            {
            return Path.Combine(Dir, "bin", name);
            }

        /// <summary>The C$ share of a machine 127.0.0.x, as a local folder.</summary>
        public static string Share(string machine)
            {
            string root = Path.Combine(Dir, machine);
            Directory.CreateDirectory(Path.Combine(root, "C$"));
            string link = "/" + machine;
            if (Directory.Exists(link) || File.Exists(link))
                Process.Start("rm", "-f " + link).WaitForExit();
            Process.Start("ln", "-s " + root + " " + link).WaitForExit();
            lock (links)
                links.Add(link);
            return Path.Combine(root, "C$");
            }

        /// <summary>Lines the fake tools logged since the start, one per run: name|arg|arg...</summary>
        public static string[] ToolRuns()
            {
            return File.Exists(ToolLog) ? File.ReadAllLines(ToolLog) : new string[0];
            }
        }

    /// <summary>
    /// Starts sessions as SessionList does (ids from 1, under the lock) and records what they report, keyed by client
    /// reference. SessionList itself holds ThreadsThatAreBusy, whose main window field needs WPF, so it does not load here.
    /// </summary>
    internal class Client : ISession
        {
        public readonly List<string> Reports = new List<string>();
        int running;

        void ISession.Finished(int id)
            {
            Interlocked.Decrement(ref running);
            }

        public void Report(object clientReference, string text)
            {
            lock (Reports)
                Reports.Add(clientReference + ": " + text);
            }

        public void Start(params Session[] sessions)
            {
            running = sessions.Length;
            lock (cynotor.ng.synchronization)
                for (int i = 0; i < sessions.Length; i++)
                    sessions[i].Start(this, i + 1);
            }

        public void Run(params Session[] sessions)
            {
            Start(sessions);
            Xunit.Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref running) == 0, 30000), "sessions did not finish: " + string.Join("; ", Reports));
            }
        }
    }
