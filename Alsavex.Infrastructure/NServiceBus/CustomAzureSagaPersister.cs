/*
 * Stores NServiceBus saga data as Azure table rows. Save inserts, Update replaces and Complete
 * deletes a row built by ToEntity, and both Get methods rebuild the data with FromEntity.
 * FromEntity records each loaded object's row version, and ToEntity puts it back on the row, which
 * ties a later Update or Complete to the version that was read. Tables are looked up by the saga
 * data type's short name and are created on first use when schema updates are on.
 */
namespace Alsavex.Infrastructure.NServiceBus
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using Microsoft.WindowsAzure.Storage;
    using Microsoft.WindowsAzure.Storage.Table;
    using Newtonsoft.Json;
    using global::NServiceBus.Saga;
    using MessagePublishing;

    /// <summary>
    /// Keeps saga data in an Azure table named after the saga data type, one row per saga
    /// (PartitionKey = RowKey = saga id). Simple members are table columns; lists, dictionaries
    /// and settings objects are stored as JSON, the message publisher settings with their concrete
    /// types. Updates are optimistic, so several role instances can share the sagas.
    /// </summary>
    public class CustomAzureSagaPersister : ISagaPersister
    {
        /// <summary>
        /// Holds the table names already checked in this process and is shared by every persister.
        /// TryAdd returns true only for the first caller, so CreateIfNotExists runs at most once
        /// per name.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> KnownTables = new ConcurrentDictionary<string, bool>();

        /// <summary>
        /// The row version each loaded saga was read at: an update made meanwhile by another
        /// instance makes Update and Complete fail, and the message is retried.
        /// </summary>
        private static readonly ConditionalWeakTable<IContainSagaData, string> ETags = new ConditionalWeakTable<IContainSagaData, string>();

        /// <summary>
        /// TypeNameHandling.Auto writes a type name only where the runtime type differs from the
        /// declared one, so members declared as a base type come back as their concrete type.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Converters = { new MessagePublishingProviderJsonConverter() }
        };

        /// <summary>
        /// These property types are written as native table columns. Any other type, enums and
        /// DateTime included, goes into a string column as JSON. Nullable forms are listed
        /// separately because PropertyType must match one of them exactly.
        /// </summary>
        private static readonly Type[] ColumnTypes =
        {
            typeof(string), typeof(Guid), typeof(bool), typeof(int), typeof(long), typeof(double), typeof(byte[]),
            typeof(Guid?), typeof(bool?), typeof(int?), typeof(long?), typeof(double?)
        };

        private readonly CloudTableClient _tableClient;
        private readonly bool _autoUpdateSchema;

        public CustomAzureSagaPersister(CloudStorageAccount account, bool autoUpdateSchema)
        {
            _tableClient = account.CreateCloudTableClient();
            _autoUpdateSchema = autoUpdateSchema;
        }

        public void Save(IContainSagaData saga)
        {
            // Insert ignores the ETag and fails if a row with this saga id already exists.
            GetTable(saga.GetType()).Execute(TableOperation.Insert(ToEntity(saga)));
        }

        public void Update(IContainSagaData saga)
        {
            // Replace is conditional on the ETag set by ToEntity. A saga that was not loaded
            // through Get carries "*" and overwrites the row unconditionally.
            GetTable(saga.GetType()).Execute(TableOperation.Replace(ToEntity(saga)));
        }

        public TSagaData Get<TSagaData>(Guid sagaId) where TSagaData : IContainSagaData
        {
            // Using the saga id as both keys makes this a point lookup. A missing row leaves
            // Result null, so default is returned.
            var result = GetTable(typeof(TSagaData)).Execute(TableOperation.Retrieve(sagaId.ToString(), sagaId.ToString()));
            return result.Result is DynamicTableEntity entity ? FromEntity<TSagaData>(entity) : default(TSagaData);
        }

        public TSagaData Get<TSagaData>(string propertyName, object propertyValue) where TSagaData : IContainSagaData
        {
            // Guid values get a typed filter so they compare against Guid columns. Every other
            // value is compared by its string form.
            var filter = propertyValue is Guid guid
                ? TableQuery.GenerateFilterConditionForGuid(propertyName, QueryComparisons.Equal, guid)
                : TableQuery.GenerateFilterCondition(propertyName, QueryComparisons.Equal, Convert.ToString(propertyValue));
            // This query filters on a property rather than the keys. When several rows match, the
            // first one returned wins; when none match, default is returned.
            var entity = GetTable(typeof(TSagaData)).ExecuteQuery(new TableQuery<DynamicTableEntity>().Where(filter)).FirstOrDefault();
            return entity != null ? FromEntity<TSagaData>(entity) : default(TSagaData);
        }

        public void Complete(IContainSagaData saga)
        {
            // Delete carries the same ETag condition as Replace, so completing a saga that was
            // changed after it was read fails.
            GetTable(saga.GetType()).Execute(TableOperation.Delete(ToEntity(saga)));
        }

        private CloudTable GetTable(Type sagaDataType)
        {
            var table = _tableClient.GetTableReference(sagaDataType.Name);
            // The table name is Type.Name, so saga data types with the same short name in
            // different namespaces use the same table.
            if (_autoUpdateSchema && KnownTables.TryAdd(sagaDataType.Name, true))
            {
                table.CreateIfNotExists();
            }
            return table;
        }

        /// <summary>
        /// Only public instance properties with both a getter and a setter and no index parameters
        /// are stored. The same list drives both writing and reading.
        /// </summary>
        private static PropertyInfo[] StoredProperties(Type type) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0).ToArray();

        private static DynamicTableEntity ToEntity(IContainSagaData saga)
        {
            // Uses the ETag recorded when this object was loaded, or "*" for an object that
            // FromEntity never produced, such as a newly created saga.
            var entity = new DynamicTableEntity(saga.Id.ToString(), saga.Id.ToString()) { ETag = ETags.TryGetValue(saga, out var etag) ? etag : "*" };
            foreach (var property in StoredProperties(saga.GetType()))
            {
                var value = property.GetValue(saga);
                // Null members are left out of the row, so on load that property keeps the value
                // the constructor gave it.
                if (value == null) continue;

                // Serializing against the declared property type lets TypeNameHandling.Auto add a
                // type name when the value is of a derived type.
                entity.Properties[property.Name] = ColumnTypes.Contains(property.PropertyType)
                    ? EntityProperty.CreateEntityPropertyFromObject(value)
                    : EntityProperty.GeneratePropertyForString(JsonConvert.SerializeObject(value, property.PropertyType, JsonSettings));
            }
            return entity;
        }

        private static TSagaData FromEntity<TSagaData>(DynamicTableEntity entity) where TSagaData : IContainSagaData
        {
            // Passing true allows saga data types whose parameterless constructor is not public.
            var saga = (TSagaData)Activator.CreateInstance(typeof(TSagaData), true);
            foreach (var property in StoredProperties(typeof(TSagaData)))
            {
                // Columns missing from the row, such as members that were null when saved, are
                // skipped.
                if (!entity.Properties.TryGetValue(property.Name, out var column)) continue;

                // PropertyAsObject returns the value in the column's table type, which must match
                // the property type for SetValue to accept it.
                property.SetValue(saga, ColumnTypes.Contains(property.PropertyType)
                    ? column.PropertyAsObject
                    : JsonConvert.DeserializeObject(column.StringValue, property.PropertyType, JsonSettings));
            }
            // The instance was just created, so ConditionalWeakTable.Add finds no existing entry.
            // The entry goes away together with the object.
            ETags.Add(saga, entity.ETag);
            return saga;
        }
    }
}
