// Stand-in for NServiceBus 5.x's Bus.Create and unicast bus over the Azure Storage Queues transport: sending by routes, publishing to the shared subscriptions, handlers, sagas, retries, error and audit queues.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Autofac;
using Microsoft.Azure;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Queue;
using Microsoft.WindowsAzure.Storage.Table;
using Newtonsoft.Json;
using NServiceBus.Config;
using NServiceBus.Config.ConfigurationSource;
using NServiceBus.Faults;
using NServiceBus.Features;
using NServiceBus.Logging;
using NServiceBus.MessageMutator;
using NServiceBus.ObjectBuilder;
using NServiceBus.Saga;
using NServiceBus.Settings;
using NServiceBus.Transport;

namespace NServiceBus
{
    public static class Bus
    {
        public static IStartableBus Create(BusConfiguration configuration)
        {
            return new UnicastBus(configuration);
        }
    }

    internal class UnicastBus : IStartableBus
    {
        private const string ErrorQueue = "error", AuditQueue = "audit", SubscriptionTable = "Subscription";
        private static readonly ILog Logger = LogManager.GetLogger(typeof(UnicastBus));

        [ThreadStatic] private static List<Action> _pendingSends;
        [ThreadStatic] private static Dictionary<string, string> _incomingHeaders;

        private readonly BusConfiguration _configuration;
        private readonly string _inputQueue;
        private readonly CloudQueueClient _queues;
        private readonly CloudTable _subscriptions;
        private readonly MessageSerializer _serializer;
        private readonly Dictionary<Type, string> _routes = new Dictionary<Type, string>();
        private readonly List<Type> _handlerTypes, _startableTypes;
        private readonly TransportConfig _transportConfig;
        private readonly ILifetimeScope _scope;
        private readonly BusNotifications _notifications = new BusNotifications();
        private readonly ISagaPersister _sagaPersister;
        private readonly CancellationTokenSource _stopping = new CancellationTokenSource();
        private readonly List<Thread> _receivers = new List<Thread>();
        private List<IWantToRunWhenBusStartsAndStops> _startables = new List<IWantToRunWhenBusStartsAndStops>();
        private bool _disposed;

        public UnicastBus(BusConfiguration configuration)
        {
            _configuration = configuration;
            _inputQueue = QueueName(configuration.Name);
            var account = CloudStorageAccount.Parse(configuration.ConnectionString);
            _queues = account.CreateCloudQueueClient();
            _subscriptions = account.CreateCloudTableClient().GetTableReference(SubscriptionTable);
            _serializer = new MessageSerializer(configuration.ConventionsBuilder.IsEncryptedProperty,
                configuration.Encryption ? RequiredSetting("RijndaelEncryptionKey") : null,
                CloudConfigurationManager.GetSetting("OldRijndaelEncryptionKey"));

            var types = (configuration.Assemblies ?? AllAssemblies.Except("NServiceBus.Core")).SelectMany(LoadableTypes)
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && Loads(t)).Distinct().ToList();
            _handlerTypes = types.Where(t => HandledTypes(t).Any()).ToList();
            _startableTypes = types.Where(typeof(IWantToRunWhenBusStartsAndStops).IsAssignableFrom).ToList();
            _transportConfig = Providers<TransportConfig>(types).FirstOrDefault() ?? new TransportConfig();
            var routing = Providers<UnicastBusConfig>(types).ToList();
            if (System.Configuration.ConfigurationManager.GetSection(nameof(UnicastBusConfig)) is UnicastBusConfig section) routing.Add(section);
            foreach (var mapping in routing.Where(r => r.MessageEndpointMappings != null).SelectMany(r => r.MessageEndpointMappings.Cast<MessageEndpointMapping>()))
                foreach (var type in mapping.MessageTypes())
                    _routes[type] = QueueName(mapping.Endpoint);

            var registrations = new ComponentRegistrations();
            var settings = new SettingsHolder { ScannedTypes = types };
            settings.SetDefault("AzureSagaStorage.ConnectionString", configuration.ConnectionString);
            if (configuration.Persistence != null)
                foreach (var supported in configuration.Persistence.Supported.Values) supported(settings);
            var features = settings.EnabledFeatures.Except(configuration.DisabledFeatures)
                .Select(t => (Feature)Activator.CreateInstance(t, true)).ToList();
            features.ForEach(feature => feature.ApplyDefaults(settings));
            features.ForEach(feature => feature.Setup(new FeatureConfigurationContext(settings, registrations)));
            var persister = registrations.Factories.FirstOrDefault(f => typeof(ISagaPersister).IsAssignableFrom(f.Key)).Value;
            _sagaPersister = (ISagaPersister)persister?.Invoke();

            Action<ContainerBuilder> register = builder =>
            {
                builder.RegisterInstance(this).As<IBus>().As<ISendOnlyBus>().ExternallyOwned();
                builder.RegisterInstance(_notifications).AsSelf();
                foreach (var type in _handlerTypes) builder.RegisterType(type).AsSelf().PropertiesAutowired();
                foreach (var type in _startableTypes) builder.RegisterType(type).AsSelf().SingleInstance();
                foreach (var factory in registrations.Factories) builder.Register(c => factory.Value()).As(factory.Key);
            };
            _scope = configuration.ExistingScope?.BeginLifetimeScope(register) ?? BuildContainer(register);
        }

        public IBus Start()
        {
            if (_configuration.Installers)
                foreach (var queue in new[] { _inputQueue, ErrorQueue, AuditQueue })
                    _queues.GetQueueReference(queue).CreateIfNotExists();
            if (_configuration.Purge) _queues.GetQueueReference(_inputQueue).Clear();

            // Every endpoint subscribes to each event type its handlers take, base interfaces included.
            _subscriptions.CreateIfNotExists();
            foreach (var eventType in _handlerTypes.SelectMany(HandledTypes).Distinct().Where(_configuration.ConventionsBuilder.IsEvent))
                _subscriptions.Execute(TableOperation.InsertOrReplace(new DynamicTableEntity(eventType.FullName, _inputQueue)));

            // Startables run before receiving, so none misses a failed message.
            _startables = _startableTypes.Select(t => (IWantToRunWhenBusStartsAndStops)_scope.Resolve(t)).ToList();
            _startables.ForEach(startable => startable.Start());

            for (var i = 0; i < Math.Max(1, _transportConfig.MaximumConcurrencyLevel); i++)
            {
                var receiver = new Thread(Receive) { IsBackground = true, Name = $"{_inputQueue} receiver {i}" };
                _receivers.Add(receiver);
                receiver.Start();
            }
            Logger.InfoFormat("Endpoint {0} started on queue {1}", _configuration.Name, _inputQueue);
            return this;
        }

        public void Publish<T>(Action<T> messageConstructor)
        {
            var message = (T)MessageSerializer.CreateInstance(typeof(T));
            messageConstructor(message);
            var types = new[] { typeof(T) }.Concat(typeof(T).GetInterfaces()).Select(t => t.FullName).ToList();
            var subscribers = _subscriptions.ExecuteQuery(new TableQuery<DynamicTableEntity>())
                .Where(s => types.Contains(s.PartitionKey)).Select(s => s.RowKey).Distinct().ToList();
            Dispatch(message, typeof(T), "Publish", subscribers);
        }

        public ICallback Send(object message)
        {
            var type = MessageSerializer.LogicalType(message.GetType());
            var route = new[] { type }.Concat(type.GetInterfaces()).Select(t => _routes.TryGetValue(t, out var queue) ? queue : null).FirstOrDefault(q => q != null);
            if (route == null) throw new InvalidOperationException($"No destination specified for message: {type.FullName}");
            Dispatch(message, type, "Send", new List<string> { route });
            // Gives null in this stub, unlike NServiceBus, whose Send returns an ICallback that
            // can register for a reply, so callers here cannot wait on or read a reply through the
            // result.
            return null;
        }

        /// <summary>Inside a handler, messages leave only after all handlers succeeded.</summary>
        private void Dispatch(object message, Type messageType, string intent, List<string> destinations)
        {
            foreach (var mutator in _scope.Resolve<IEnumerable<IMessageMutator>>())
                message = mutator.MutateOutgoing(message);
            var id = Guid.NewGuid().ToString();
            var headers = new Dictionary<string, string>
            {
                ["NServiceBus.MessageId"] = id,
                ["NServiceBus.CorrelationId"] = id,
                ["NServiceBus.ConversationId"] = _incomingHeaders != null && _incomingHeaders.TryGetValue("NServiceBus.ConversationId", out var conversation) ? conversation : Guid.NewGuid().ToString(),
                ["NServiceBus.MessageIntent"] = intent,
                ["NServiceBus.EnclosedMessageTypes"] = messageType.AssemblyQualifiedName,
                ["NServiceBus.OriginatingEndpoint"] = _configuration.Name,
                ["NServiceBus.OriginatingMachine"] = Environment.MachineName,
                ["NServiceBus.ReplyToAddress"] = _inputQueue,
                ["NServiceBus.TimeSent"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:ffffff Z"),
            };
            var envelope = new Envelope { Id = id, Headers = headers, Body = _serializer.Serialize(message) };
            Action send = () => destinations.ForEach(queue => Enqueue(queue, envelope, null, intent == "Publish"));
            if (_pendingSends != null) _pendingSends.Add(send);
            else send();
            if (destinations.Count == 0) Logger.DebugFormat("No subscribers for {0}", messageType.FullName);
        }

        /// <summary>A subscriber whose queue is gone is skipped.</summary>
        private void Enqueue(string queue, Envelope envelope, TimeSpan? delay, bool toSubscriber = false)
        {
            try
            {
                _queues.GetQueueReference(queue).AddMessage(new CloudQueueMessage(JsonConvert.SerializeObject(envelope)), null, delay);
            }
            catch (StorageException e) when (toSubscriber && e.RequestInformation?.HttpStatusCode == 404)
            {
                Logger.WarnFormat("The queue {0} of a subscriber does not exist", queue);
            }
        }

        private void Receive()
        {
            var queue = _queues.GetQueueReference(_inputQueue);
            var idle = 50;
            while (!_stopping.IsCancellationRequested)
            {
                try
                {
                    var queued = queue.GetMessage(TimeSpan.FromMinutes(10));
                    if (queued == null)
                    {
                        _stopping.Token.WaitHandle.WaitOne(idle = Math.Min(idle * 2, 1000));
                        continue;
                    }
                    idle = 50;
                    Process(JsonConvert.DeserializeObject<Envelope>(queued.AsString));
                    queue.DeleteMessage(queued);
                }
                catch (Exception e)
                {
                    Logger.Error($"Receiving from {_inputQueue} failed", e);
                    _stopping.Token.WaitHandle.WaitOne(1000);
                }
            }
        }

        /// <summary>First-level retries, then second-level retries by the retry policy, then the error queue.</summary>
        private void Process(Envelope envelope)
        {
            Exception failure = null;
            for (var attempt = 0; attempt < Math.Max(1, _transportConfig.MaxRetries); attempt++)
            {
                try
                {
                    Handle(envelope);
                    failure = null;
                    break;
                }
                catch (Exception e)
                {
                    failure = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    Logger.Warn($"Attempt {attempt + 1} to handle message {envelope.Id} failed", failure);
                }
            }

            var headers = envelope.Headers;
            if (failure == null)
            {
                headers["NServiceBus.ProcessingEndpoint"] = _configuration.Name;
                headers["NServiceBus.ProcessingEnded"] = DateTime.UtcNow.ToString("o");
                // Every successfully handled message is copied to the audit queue in this stub,
                // unlike NServiceBus, which forwards to an audit queue only when auditing is
                // configured.
                Enqueue(AuditQueue, envelope, null);
                return;
            }

            headers["NServiceBus.ExceptionInfo.ExceptionType"] = failure.GetType().FullName;
            headers["NServiceBus.ExceptionInfo.Message"] = Cut(failure.Message, 2000);
            headers["NServiceBus.ExceptionInfo.StackTrace"] = Cut(failure.StackTrace, 4000);
            headers["NServiceBus.FailedQ"] = _inputQueue;
            headers["NServiceBus.TimeOfFailure"] = DateTime.UtcNow.ToString("o");
            var delay = TimeSpan.MinValue;
            try
            {
                delay = _configuration.RetryPolicy(new TransportMessage(headers));
            }
            catch (Exception e)
            {
                Logger.Error("The retry policy failed", e);
            }

            if (delay >= TimeSpan.Zero)
            {
                headers["NServiceBus.Retries"] = (headers.TryGetValue("NServiceBus.Retries", out var retries) ? int.Parse(retries) + 1 : 1).ToString();
                Enqueue(_inputQueue, envelope, delay);
                return;
            }

            Enqueue(ErrorQueue, envelope, null);
            Logger.Error($"Message {envelope.Id} moved to the error queue", failure);
            _notifications.Errors.SentToErrorQueue.OnNext(new FailedMessage(new Dictionary<string, string>(headers), envelope.Body, failure));
        }

        private void Handle(Envelope envelope)
        {
            var messageType = Type.GetType(envelope.Headers["NServiceBus.EnclosedMessageTypes"].Split(';')[0], true);
            var message = _serializer.Deserialize(envelope.Body, messageType);
            using (var scope = _scope.BeginLifetimeScope())
            {
                foreach (var mutator in scope.Resolve<IEnumerable<IMessageMutator>>())
                    message = mutator.MutateIncoming(message);

                _pendingSends = new List<Action>();
                _incomingHeaders = envelope.Headers;
                try
                {
                    var handlers = _handlerTypes.Where(t => HandledTypes(t).Any(h => h.IsInstanceOfType(message))).ToList();
                    if (handlers.Count == 0) Logger.WarnFormat("No handlers for message type {0}", messageType.FullName);
                    foreach (var handlerType in handlers)
                    {
                        var handler = scope.Resolve(handlerType);
                        if (handler is Saga.Saga saga)
                            HandleWithSaga(saga, message, envelope.Headers);
                        else
                            Invoke(handler, message);
                    }
                    _pendingSends.ForEach(send => send());
                }
                finally
                {
                    _pendingSends = null;
                    _incomingHeaders = null;
                }
            }
        }

        /// <summary>Finds the saga by its mapped property; a message that starts the saga creates one when none is found.</summary>
        private void HandleWithSaga(Saga.Saga saga, object message, Dictionary<string, string> headers)
        {
            var mappings = saga.GetMappings();
            var mapping = mappings.FirstOrDefault(m => m.MessageType == MessageSerializer.LogicalType(message.GetType()))
                          ?? mappings.FirstOrDefault(m => m.MessageType.IsInstanceOfType(message));
            var value = mapping?.MessageProperty(message);
            var data = mapping == null ? null : (IContainSagaData)typeof(ISagaPersister).GetMethods()
                .Single(m => m.Name == "Get" && m.GetParameters().Length == 2).MakeGenericMethod(saga.SagaDataType)
                .Invoke(_sagaPersister, new[] { mapping.SagaProperty, value });

            var isNew = data == null;
            if (isNew)
            {
                var starts = saga.GetType().GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IAmStartedByMessages<>) && i.GetGenericArguments()[0].IsInstanceOfType(message));
                if (!starts)
                {
                    // A message that finds no saga is only logged and dropped here, unlike
                    // NServiceBus, which also calls the IHandleSagaNotFound implementations for
                    // it.
                    Logger.InfoFormat("No saga {0} found for message {1}; ignored", saga.GetType().Name, headers["NServiceBus.MessageId"]);
                    return;
                }
                data = (IContainSagaData)Activator.CreateInstance(saga.SagaDataType, true);
                data.Id = Guid.NewGuid();
                data.OriginalMessageId = headers["NServiceBus.MessageId"];
                data.Originator = headers["NServiceBus.ReplyToAddress"];
                if (mapping != null) saga.SagaDataType.GetProperty(mapping.SagaProperty).SetValue(data, value);
            }

            saga.Entity = data;
            saga.Bus = this;
            Invoke(saga, message);

            if (saga.Completed)
            {
                if (!isNew) _sagaPersister.Complete(data);
            }
            else if (isNew) _sagaPersister.Save(data);
            else _sagaPersister.Update(data);
        }

        private static void Invoke(object handler, object message)
        {
            foreach (var handled in HandledTypes(handler.GetType()).Where(t => t.IsInstanceOfType(message)))
                typeof(IHandleMessages<>).MakeGenericType(handled).GetMethod("Handle").Invoke(handler, new[] { message });
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _stopping.Cancel();
            _receivers.ForEach(receiver => receiver.Join());
            _startables.ForEach(startable => startable.Stop());
            _scope.Dispose();
        }

        private static IEnumerable<Type> HandledTypes(Type handlerType)
        {
            return handlerType.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandleMessages<>)).Select(i => i.GetGenericArguments()[0]);
        }

        private static IEnumerable<T> Providers<T>(IEnumerable<Type> types)
        {
            return types.Where(typeof(IProvideConfiguration<T>).IsAssignableFrom)
                .Select(t => ((IProvideConfiguration<T>)Activator.CreateInstance(t, true)).GetConfiguration());
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
            catch (Exception)
            {
                return Enumerable.Empty<Type>();
            }
        }

        /// <summary>False for a type whose interfaces cannot be loaded.</summary>
        private static bool Loads(Type type)
        {
            try
            {
                return type.GetInterfaces() != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static ILifetimeScope BuildContainer(Action<ContainerBuilder> register)
        {
            var builder = new ContainerBuilder();
            register(builder);
            return builder.Build();
        }

        /// <summary>An endpoint's queue: its name lower-cased with '.' as '-'.</summary>
        internal static string QueueName(string endpoint)
        {
            return endpoint.Split('@')[0].ToLowerInvariant().Replace('.', '-');
        }

        private static string RequiredSetting(string name)
        {
            var value = CloudConfigurationManager.GetSetting(name);
            if (string.IsNullOrEmpty(value)) throw new InvalidOperationException($"The setting {name} is needed to encrypt message properties.");
            return value;
        }

        private static string Cut(string text, int length)
        {
            return text == null || text.Length <= length ? text ?? string.Empty : text.Substring(0, length);
        }

        /// <summary>The queue message: headers and the Base64 message body.</summary>
        private class Envelope
        {
            public string Id { get; set; }
            public Dictionary<string, string> Headers { get; set; }
            public byte[] Body { get; set; }
        }
    }
}
