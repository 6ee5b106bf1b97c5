/*
 * A resolver that adds its own registrations to an Autofac ContainerBuilder before the container
 * is built.
 */
namespace Alsavex.Init.Dependencies
{
    using Autofac;

    internal interface IInternalResolver : IResolver
    {
        void Apply(ContainerBuilder builder);
    }
}
