// Stand-in for the Windows API call that sets the system clock (kernel32 SetSystemTime).
// It never touches this machine's clock: it records the UTC time it was asked to set in
// $SNITCH_HOST_DIR/systemtime.txt (round-trip format), where the host's clock is kept.
using System.Globalization;

namespace Stubs
{
    public struct SYSTEMTIME
    {
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;
    }

    public static class Kernel32
    {
        /// <summary>Sets the host clock to the given UTC time; false when the time is not valid.</summary>
        public static bool SetSystemTime(ref SYSTEMTIME time)
        {
            DateTime utc;
            try
            {
                utc = new DateTime(time.wYear, time.wMonth, time.wDay, time.wHour, time.wMinute, time.wSecond,
                    time.wMilliseconds, DateTimeKind.Utc);
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }

            Directory.CreateDirectory(HostState.Dir);
            File.WriteAllText(HostState.PathOf("systemtime.txt"), utc.ToString("o", CultureInfo.InvariantCulture));
            return true;
        }
    }
}
