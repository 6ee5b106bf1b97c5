// Stand-in for NServiceBus 5.x sagas (NServiceBus.Saga): saga base class, message-to-saga mapping and the persister contract.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace NServiceBus.Saga
{
    public interface IAmStartedByMessages<T> : IHandleMessages<T>
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class UniqueAttribute : Attribute
    {
    }

    public interface ISagaPersister
    {
        void Save(IContainSagaData saga);
        void Update(IContainSagaData saga);
        TSagaData Get<TSagaData>(Guid sagaId) where TSagaData : IContainSagaData;
        TSagaData Get<TSagaData>(string propertyName, object propertyValue) where TSagaData : IContainSagaData;
        void Complete(IContainSagaData saga);
    }

    public abstract class Saga
    {
        public IContainSagaData Entity { get; set; }
        public bool Completed { get; private set; }
        public IBus Bus { get; set; }

        protected virtual void MarkAsComplete()
        {
            Completed = true;
        }

        internal abstract Type SagaDataType { get; }
        internal abstract List<SagaMapping> GetMappings();
    }

    public abstract class Saga<TSagaData> : Saga where TSagaData : IContainSagaData, new()
    {
        public TSagaData Data
        {
            get { return (TSagaData)Entity; }
            set { Entity = value; }
        }

        protected internal abstract void ConfigureHowToFindSaga(SagaPropertyMapper<TSagaData> mapper);

        internal override Type SagaDataType => typeof(TSagaData);

        internal override List<SagaMapping> GetMappings()
        {
            var mapper = new SagaPropertyMapper<TSagaData>();
            ConfigureHowToFindSaga(mapper);
            return mapper.Mappings;
        }
    }

    internal class SagaMapping
    {
        public Type MessageType;
        public Func<object, object> MessageProperty;
        public string SagaProperty;
    }

    public class SagaPropertyMapper<TSagaData>
    {
        internal readonly List<SagaMapping> Mappings = new List<SagaMapping>();

        public ToSagaExpression<TSagaData, TMessage> ConfigureMapping<TMessage>(Expression<Func<TMessage, object>> messageProperty)
        {
            var getter = messageProperty.Compile();
            var mapping = new SagaMapping { MessageType = typeof(TMessage), MessageProperty = m => getter((TMessage)m) };
            Mappings.Add(mapping);
            return new ToSagaExpression<TSagaData, TMessage>(mapping);
        }
    }

    public class ToSagaExpression<TSagaData, TMessage>
    {
        private readonly SagaMapping _mapping;

        internal ToSagaExpression(SagaMapping mapping)
        {
            _mapping = mapping;
        }

        public void ToSaga(Expression<Func<TSagaData, object>> sagaEntityProperty)
        {
            var body = sagaEntityProperty.Body is UnaryExpression unary ? unary.Operand : sagaEntityProperty.Body;
            _mapping.SagaProperty = ((PropertyInfo)((MemberExpression)body).Member).Name;
        }
    }
}
