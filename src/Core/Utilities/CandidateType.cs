namespace Snitch.Core.Utilities
{
    /// <summary>
    /// Numbered by position from 0, so inserting a member shifts the values of those after it.
    /// </summary>
    public enum CandidateType
    {
        Local,
        Teredo,
        HandShake
    }
}
