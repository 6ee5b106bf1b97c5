using Alsavex.Messages.Core;

namespace Alsavex.Messages.Events
{
    /// <summary>
    /// A job event; every event carries the job it belongs to.
    /// </summary>
    public interface IEvent : IHaveBasicJobProperties
    {
    }
}
