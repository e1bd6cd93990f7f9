/*
 * Builds a temporary .rdp file for one host and opens it with mstsc. Start first purges stale
 * files, then writes the address, a fullscreen or windowed layout placed on the chosen monitor,
 * optional encrypted credentials and a fixed list of session options. It then closes the file,
 * sets a per-host value under the current user's Terminal Server Client LocalDevices key and
 * launches mstsc with the file path. ScreenSettings carries the layout choice and converts it to
 * and from text such as "Fullscreen" or "1280x1024".
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace ZENNETRA.RDP
{
    public class Connection
    {
        [DllImport("user32.dll", CharSet=CharSet.Auto)]
        public static extern int PostMessage(HandleRef hwnd, int msg, IntPtr wparam, IntPtr lparam); 

        public static void Start(String hostname, String ipaddress, String user, String password, ScreenSettings settings, OpenOnScreen screen)
        {
            removeOldFiles();

            String uid = String.Format("{0}.{1}", hostname, Path.GetRandomFileName());
            // Path.GetRandomFileName gives a name like xxxxxxxx.yyy, so uid is
            // "srv01.xxxxxxxx.yyy". Dropping its last extension and adding the suffix gives
            // "srv01.xxxxxxxx.netusetool.rdp", the pattern removeOldFiles matches.
            String path = Path.GetTempPath() + Path.GetFileNameWithoutExtension(uid) + ".netusetool.rdp";
            StreamWriter writer = File.CreateText(path);


            writer.WriteLine("full address:s:{0}", ipaddress);

            if (settings.Mode == ScreenMode.Fullscreen)
            {
                writer.WriteLine("screen mode id:i:2");
                // The right and bottom values are built from the monitor's own bounds. For
                // example, a 1920x1080 monitor at left 1920, top 0 gives 1970,0,3852,1080.
                writer.WriteLine("winposstr:s:0,0,{0},{1},{2},{3}",
                    screen.Bounds.Left + 50,
                    screen.Bounds.Top,
                    screen.Bounds.Left + screen.Bounds.Width + 12,
                    screen.Bounds.Height
                    );
            }
            else
            {
                writer.WriteLine("screen mode id:i:1");
                writer.WriteLine("desktopwidth:i:{0}", settings.Width);
                writer.WriteLine("desktopheight:i:{0}", settings.Height);

                // The right edge adds 150, the desktop width and twice system metric 32 to the
                // monitor's left. The bottom adds 150, the desktop height, metric 4 and twice
                // metric 33 to its top. For example, 1024x768 on a monitor at 0,0 gives right 1174
                // plus 2×metric 32 and bottom 918 plus metric 4 plus 2×metric 33.
                writer.WriteLine("winposstr:s:0,1,{0},{1},{2},{3}",
                    screen.Bounds.Left + 50,
                    screen.Bounds.Top,
                    screen.Bounds.Left + 150 + settings.Width + 2*SystemMetrics.GetSystemMetrics(32),
                    screen.Bounds.Top + 150 + settings.Height + SystemMetrics.GetSystemMetrics(4) + 2 * SystemMetrics.GetSystemMetrics(33)
                    );
            }

            writer.WriteLine("session bpp:i:32");
            // Credentials are written only when a password is given; with a null password the user
            // name is left out as well.
            if (password != null)
            {
                // The password goes in as the hex text DataProtection.Encrypt returns, under the
                // binary "password 51" key.
                String protectedPassword = DataProtection.Encrypt(password);
                writer.WriteLine("username:s:{0}", user);
                writer.WriteLine("password 51:b:{0}", protectedPassword);
            }
            writer.WriteLine("administrative session:i:1");
            writer.WriteLine("connect to console:i:1");
            writer.WriteLine("compression:i:1");
            writer.WriteLine("auto connect:i:1");
            writer.WriteLine("keyboardhook:i:2");
            writer.WriteLine("audiomode:i:0");
            writer.WriteLine("redirectdrives:i:1");
            writer.WriteLine("redirectprinters:i:0");
            writer.WriteLine("redirectcomports:i:0");
            writer.WriteLine("redirectsmartcards:i:1");
            writer.WriteLine("displayconnectionbar:i:1");
            writer.WriteLine("alternate shell:s:");
            writer.WriteLine("shell working directory:s:");
            writer.WriteLine("disable wallpaper:i:0");
            writer.WriteLine("disable full window drag:i:1");
            writer.WriteLine("disable menu anims:i:1");
            writer.WriteLine("disable themes:i:1");
            writer.WriteLine("bitmapcachepersistenable:i:1");
            writer.WriteLine("autoreconnection enabled:i:1");
            writer.WriteLine("disable cursor setting:i:0");
            writer.WriteLine("redirectclipboard:i:1");
            writer.WriteLine("redirectposdevices:i:0");
            writer.WriteLine("authentication level:i:2");
            writer.WriteLine("prompt for credentials:i:0");
            writer.WriteLine("promptcredentialonce:i:1");
            writer.WriteLine("negotiate security layer:i:1");
            writer.WriteLine("remoteapplicationmode:i:0");
            writer.WriteLine("allow desktop composition:i:0");
            writer.WriteLine("allow font smoothing:i:0");
            writer.WriteLine("gatewayhostname:s:");
            writer.WriteLine("gatewayusagemethod:i:0");
            writer.WriteLine("gatewaycredentialssource:i:4");
            writer.WriteLine("gatewayprofileusagemethod:i:0");
            writer.Close();

            ProcessStartInfo process = new ProcessStartInfo();
            process.FileName = "mstsc.exe";
            process.Arguments = string.Format("\"{0}\"", path);

            // The registry value is set before the mstsc process is started, so it already exists
            // when that process begins.
            disableSecurityPrompt(hostname);

            Process.Start(process);
        }

        /// <summary>
        /// Writes 13 as the host's value only when none exists yet, so a value already stored for
        /// that host is kept. Any failure is only printed to the console and does not stop the
        /// launch.
        /// </summary>
        private static void disableSecurityPrompt(String hostname)
        {
            try{
                RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Terminal Server Client\LocalDevices\");
                if (key.GetValue(hostname) == null)
                {
                    key.SetValue(hostname, 13);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Deletes .netusetool.rdp files in the temp folder created more than two minutes ago, so a
        /// file just handed to mstsc is left alone. The scan runs under the shared
        /// cynotor.ng.synchronization lock, so two callers holding that lock never delete at the
        /// same time.
        /// </summary>
        private static void removeOldFiles()
        {
            lock(cynotor.ng.synchronization)
            {
            DirectoryInfo directory = new DirectoryInfo(Path.GetTempPath());
            foreach (FileInfo file in directory.GetFiles("*.netusetool.rdp"))
            {
                if (file.CreationTime < DateTime.Now.AddMinutes(-2))
                {
                    try
                    {
                        // The read-only flag is cleared first because File.Delete throws on
                        // read-only files.
                        if (file.IsReadOnly)
                        {
                            file.IsReadOnly = false;
                            File.Delete(file.FullName);
                        }
                        else
                        {
                            File.Delete(file.FullName);
                        }
                    }
                    catch (IOException ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }
            }
        }

        public enum ScreenMode
        {
            Fullscreen,
            Windowed
        };

        /// <summary>
        /// The constructor is private, so instances come only from Fullscreen, which carries width
        /// and height 0, or from Windowed.
        /// </summary>
        public class ScreenSettings
        {
            public ScreenMode Mode { get; private set; }
            public int Width { get; private set; }
            public int Height { get; private set; }

            public static ScreenSettings Fullscreen
            {
                get { return new ScreenSettings(ScreenMode.Fullscreen, 0, 0); }
            }

            public static ScreenSettings Windowed(int width, int height)
            {
                return new ScreenSettings(ScreenMode.Windowed, width, height);
            }

            private ScreenSettings(ScreenMode mode, int width, int height)
            {
                Mode = mode;
                Width = width;
                Height = height;
            }

            /// <summary>
            /// Reverses ToString and is called on an existing instance. "1280x1024" gives
            /// Windowed(1280, 1024). "1280X1024" or "1280x" leaves one part and falls back to
            /// fullscreen. A non-numeric part such as "axb" makes Convert.ToInt32 throw
            /// FormatException.
            /// </summary>
            public ScreenSettings Parse(String serialized)
            {
                if (serialized.CompareTo("Fullscreen") == 0)
                {
                    return Fullscreen;
                }

                String[] splitResult = serialized.Split(new string[] { "x"}, StringSplitOptions.RemoveEmptyEntries);
                if (splitResult.Length != 2)
                {
                    return Fullscreen;
                }

                int screenWidth = Convert.ToInt32(splitResult[0]);
                int screenHeight = Convert.ToInt32(splitResult[1]);

                return Windowed(screenWidth, screenHeight);
            }
    
            /// <summary>
            /// Produces the text Parse reads back: "Fullscreen", or width x height such as
            /// "1024x768".
            /// </summary>
            public override String ToString()
            {
                switch (Mode)
                {
                    case ScreenMode.Fullscreen:
                        return "Fullscreen";
                    case ScreenMode.Windowed:
                        return String.Format("{0}x{1}", Width, Height);
                    default:
                        return "Unkown";
                }
            }
        }
    }
}
