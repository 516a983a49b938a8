namespace Snitch.Core
{
    /// <summary>
    /// Connect-request details; every member is a settable string except the Detail flag.
    /// </summary>
    public class SpecialConnectInfo : IConnectRequestInfo
    {
        public string PingCode { get; set; }
        public string AuthLogin { get; set; }
        public string AuthPass { get; set; }
        public string Name { get; set; }
        public bool Detail { get; set; }
        public string AppealNumber { get; set; }
        public string AppealDate { get; set; }
        public string EmployeeName { get; set; }
    }
}
