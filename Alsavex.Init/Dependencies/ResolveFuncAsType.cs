/*
 * Registers a factory delegate with Autofac under the service type TInterface. Each resolution of
 * TInterface calls the delegate with the current component context, so values the delegate
 * captures are read at resolve time.
 */
namespace Alsavex.Init.Dependencies
{
    using System;
    using Autofac;

    internal class ResolveFuncAsType<T, TInterface> : IInternalResolver
    {
        private readonly Func<IComponentContext, T> _resolveFunc;

        internal ResolveFuncAsType(Func<IComponentContext, T> resolveFunc)
        {
            _resolveFunc = resolveFunc;
        }

        public void Apply(ContainerBuilder builder)
        {
            builder.Register(_resolveFunc).As<TInterface>();
        }
    }
}
