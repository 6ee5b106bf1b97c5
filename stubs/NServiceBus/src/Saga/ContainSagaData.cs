// Stand-in for NServiceBus 5.x (NServiceBus.Saga.ContainSagaData): the base of stored saga state.
using System;

namespace NServiceBus.Saga
{
    public abstract class ContainSagaData : IContainSagaData
    {
        public virtual Guid Id { get; set; }
        public virtual string Originator { get; set; }
        public virtual string OriginalMessageId { get; set; }
    }

    public interface IContainSagaData
    {
        Guid Id { get; set; }
        string Originator { get; set; }
        string OriginalMessageId { get; set; }
    }
}
