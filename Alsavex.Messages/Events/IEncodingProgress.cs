/*
 * Event pairing a progress number with an EncodingState checked against the enum's defined values.
 */
using Alsavex.Messages.Validation;

namespace Alsavex.Messages.Events
{
    public interface IEncodingProgress : IEvent
    {
        ushort Progress { get; set; }
        [ValidEnumValue]
        EncodingState EncodingState { get; set; }
    }
}
