/*
 * Opens a VNC viewer on a server. It writes a connection file to the temp folder holding the host,
 * port 5900, the password and a fixed set of options, and starts the viewer with -config pointing
 * at that file. Done is reported once the viewer process starts, and the file is deleted after the
 * viewer exits. Any failure before or during the Done callback leads to ITightVNC_Error. All of
 * this runs on a background thread.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.IO;

namespace Cynotor.Ng.Connections
{
    internal class TightVNC
    {
        /// <summary>
        /// The third argument is the path of the viewer executable and arrives in DoWork as
        /// VNCLocation.
        /// </summary>
        public void Start(string ServerName, string PassWord, string PuttyLocation, ITightVNC iTightVNC)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
            {
                // A background thread, as it waits for the viewer and must not keep the program running.
                new Thread(() => DoWork(ServerName, PassWord, PuttyLocation, iTightVNC)) { IsBackground = true }.Start();
            }
        }

        private static void DoWork(string ServerName, string PassWord, string VNCLocation, ITightVNC iTightVNC)
        {
            try
            {
                // For ServerName "srv1" and a random name "abcd1234.xyz", uid becomes
                // "srv1.abcd1234.xyz". The next line strips ".xyz" and builds the path
                // <temp>srv1.abcd1234.vnc. The random part keeps two connections to the same
                // server from sharing a file.
                string uid = String.Format("{0}.{1}", ServerName, Path.GetRandomFileName());
                uid = Path.GetTempPath() + Path.GetFileNameWithoutExtension(uid) + ".vnc";

                // CreateText overwrites any existing file at this path.
                StreamWriter SW          = File.CreateText(uid);
                             SW.WriteLine("[connection]");
                             SW.WriteLine("host={0}",   ServerName);
                             SW.WriteLine("port={0}",     5900);
                             // The password is written exactly as given.
                             SW.WriteLine("password={0}", PassWord);
                             SW.WriteLine("[options]");
                             SW.WriteLine("use_encoding_1=1");
                             SW.WriteLine("copyrect=1");
                             SW.WriteLine("viewonly=0");
                             SW.WriteLine("fullscreen=0");
                             SW.WriteLine("8bit=0");
                             SW.WriteLine("shared=1");
                             SW.WriteLine("belldeiconify=0");
                             SW.WriteLine("disableclipboard=0");
                             SW.WriteLine("swapmouse=0");
                             SW.WriteLine("fitwindow=0");
                             SW.WriteLine("cursorshape=1");
                             SW.WriteLine("noremotecursor=0");
                             SW.WriteLine("preferred_encoding=7");
                             SW.WriteLine("compresslevel=-1");
                             SW.WriteLine("quality=6");
                             SW.WriteLine("localcursor=1");
                             SW.WriteLine("scale_den=1");
                             SW.WriteLine("scale_num=1");
                             SW.WriteLine("local_cursor_shape=1");
                             SW.Close();

                ProcessStartInfo pro = new ProcessStartInfo();
                pro.FileName = VNCLocation;
                // Quoting keeps a temp path that contains spaces as a single argument.
                String args = "-config " + PuttySSH.QuoteArgument(uid);
                pro.Arguments = String.Format(args);
                Process p;
                try
                {
                    p = Process.Start(pro);
                }
                catch
                {
                    // If the viewer fails to start, the password file is removed before the
                    // exception is passed on to the Error callback.
                    File.Delete(uid);
                    throw;
                }
                
                // Done is sent before waiting, so the caller is not held up for as long as the
                // viewer stays open.
                lock (cynotor.ng.synchronization)
                {
                    using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
                    {
                        iTightVNC.ITightVNC_Done();
                    }
                }

                // The connection file holds the password, so it is removed once the viewer exits.
                if (p != null)
                {
                    // Errors from waiting or deleting are swallowed, since Done has already been
                    // sent and an Error must not follow it.
                    try
                    {
                        // If the program exits first, this background thread ends and the file
                        // stays behind.
                        p.WaitForExit();
                        File.Delete(uid);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                lock (cynotor.ng.synchronization)
                {
                    using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
                    {
                        iTightVNC.ITightVNC_Error();
                    }
                }
            }
        }
    }
}
