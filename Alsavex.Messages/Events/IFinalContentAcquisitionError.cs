/*
 * Adds no members to IFinalError, so only its type sets it apart.
 */
namespace Alsavex.Messages.Events
{
    public interface IFinalContentAcquisitionError : IFinalError
    {
    }
}
