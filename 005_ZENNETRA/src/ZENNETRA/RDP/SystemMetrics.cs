using System;
using System.Runtime.InteropServices;

namespace ZENNETRA.RDP
{
    /// <summary>
    /// user32 GetSystemMetrics (for example 4 = caption height, 32/33 = sizing frame width/height).
    /// Where user32 is not present (off Windows) every metric is 0.
    /// </summary>
    public static class SystemMetrics
    {
        [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
        private static extern int NativeGetSystemMetrics(int nIndex);

        public static int GetSystemMetrics(int nIndex)
        {
            try
            {
                return NativeGetSystemMetrics(nIndex);
            }
            catch (DllNotFoundException)
            {
                return 0;
            }
            catch (EntryPointNotFoundException)
            {
                return 0;
            }
        }
    }
}
