/*
 * Names the two mapping actions, Transform and Extract.
 */
namespace Alsavex.AcquisitionWorkerRole
{
    internal enum MappingAction
    {
        Transform,
        Extract
    };
}
