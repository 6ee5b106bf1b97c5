namespace Alsavex.Init.Dependencies
{
    using Autofac;

    /// <summary>
    /// Registers T as its own type with Autofac and also fills its settable properties from the
    /// container, in addition to its constructor arguments.
    /// </summary>
    public class AutoWireProperties<T> : IInternalResolver
    {
        public void Apply(ContainerBuilder builder)
        {
            builder.RegisterType<T>()
                .PropertiesAutowired();
        }
    }
}
