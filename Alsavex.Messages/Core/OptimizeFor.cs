namespace Alsavex.Messages.Core
{
    /// <summary>
    /// This property lets the user declare which
    /// optimation level they prefer for VoD encoding.
    /// The default is "Balance" if not otherwise meantioned.
    /// </summary>
    public enum OptimizeFor
    {
        /// <summary>
        /// Zero is Speed, so an unset value is Speed, not Balance.
        /// </summary>
        Speed,
        Balance,
        Quality
    }
}
