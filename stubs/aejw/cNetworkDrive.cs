// Stands in for aejw's cNetworkDrive (a freely published class mapping network shares through mpr.dll), which is
// not a package. Own small replacement with only what ZENNETRA calls: ShareName, MapDrive(user, password),
// UnMapDrive(). On Windows it connects \\host\share (no drive letter) with WNetAddConnection2 and disconnects with
// WNetCancelConnection2; elsewhere there are no SMB shares to connect: local folders stand for them, so both
// calls only check the share name.
using System;
using System.Runtime.InteropServices;

namespace aejw
{
    public class cNetworkDrive
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(NETRESOURCE lpNetResource, string lpPassword, string lpUsername, int dwFlags);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetCancelConnection2(string lpName, int dwFlags, int fForce);

        private const int RESOURCETYPE_ANY = 0;

        /// <summary>
        /// The share, for example \\srv1\IPC$.
        /// </summary>
        public string ShareName { get; set; }

        private static bool OnWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>
        /// Connects the share with the credentials; a failure throws with the Windows error text.
        /// </summary>
        public void MapDrive(string User, string Password)
        {
            CheckShareName();
            if (!OnWindows)
                return;
            NETRESOURCE resource = new NETRESOURCE() { dwType = RESOURCETYPE_ANY, lpRemoteName = ShareName };
            int result = WNetAddConnection2(resource, String.IsNullOrEmpty(Password) ? null : Password, String.IsNullOrEmpty(User) ? null : User, 0);
            if (result != 0)
                throw new System.ComponentModel.Win32Exception(result);
        }

        /// <summary>
        /// Disconnects the share, even with open files; a failure throws with the Windows error text.
        /// </summary>
        public void UnMapDrive()
        {
            CheckShareName();
            if (!OnWindows)
                return;
            int result = WNetCancelConnection2(ShareName, 0, 1);
            if (result != 0)
                throw new System.ComponentModel.Win32Exception(result);
        }

        private void CheckShareName()
        {
            if (String.IsNullOrEmpty(ShareName) || !ShareName.StartsWith("\\\\") || ShareName.Length < 3)
                throw new ArgumentException("Share name must look like \\\\host\\share");
        }
    }
}
