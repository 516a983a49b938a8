namespace Snitch.Core
{
    /// <summary>
    /// Two measured doubles; this type fixes no units.
    /// </summary>
    public class TimeTestResult
    {
        public double Diff { get; set; }
        public double PingDelay { get; set; }
    }
}
