using Calsato.Security.Containers;

namespace Alsavex.MediaProcessing.Protecting
{
    /// <summary>
    /// The byte order element shall contain the byte order of the encrypted blocks defined in section 5.3 of ISO/IEC 23001-7 for CENC and section 7.4.2 of DASH-IF IOP. It shall be used to
    /// specify the byte order in which the encrypted <code>ContentGuardControl</code> object is mapped into an integer value.
    /// Supported values are:
    /// </summary>
    /// <remarks>
    /// 0 - for big-endian (network byte order);
    /// 1 - for little-endian (which is used for integer value representation of fourCC strings).
    /// </remarks>
    public enum ByteOrder
    {
        /// <summary>
        /// These numbers are the values defined in the summary above, so they must not be
        /// renumbered.
        /// </summary>
        BigEndian = 0,
        LittleEndian = 1,
    }
}
