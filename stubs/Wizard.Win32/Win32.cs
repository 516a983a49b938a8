// Stand-in for the Wizard.Win32 package (not served): only the members this project calls.
using System.Diagnostics;

namespace Wizard.Win32
{
    public static class Kernel32
    {
        public static bool QueryPerformanceFrequency(out long frequency)
        {
            frequency = Stopwatch.Frequency;
            return true;
        }

        public static bool QueryPerformanceCounter(out long counter)
        {
            counter = Stopwatch.GetTimestamp();
            return true;
        }
    }

    public static class Win32Interop
    {
        /// <summary>Bitness of the operating system.</summary>
        public static bool Is64Bit => Environment.Is64BitOperatingSystem;
    }
}

namespace Wizard.Win32.User32
{
    public enum VirtualKey
    {
    }
}
