namespace Alsavex.Init.Dependencies
{
    /// <summary>
    /// A registration handed to DependencyResolver; only IInternalResolver entries change the
    /// container.
    /// </summary>
    public interface IResolver
    {
    }
}
