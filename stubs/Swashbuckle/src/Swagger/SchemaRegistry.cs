// Stand-in for Swashbuckle 5.x's SchemaRegistry: builds the schemas of the types an API uses, registering each object
// type once under "definitions". An interface's schema holds only the properties it declares itself.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Swashbuckle.Swagger
{
	public class SchemaRegistry
	{
		private readonly JsonSerializerSettings _jsonSerializerSettings;
		private readonly IDictionary<Type, Func<Schema>> _customSchemaMappings;
		private readonly IEnumerable<ISchemaFilter> _schemaFilters;
		private readonly bool _describeAllEnumsAsStrings;
		private readonly Dictionary<Type, string> _registeredIds = new Dictionary<Type, string>();

		public SchemaRegistry(JsonSerializerSettings jsonSerializerSettings, IDictionary<Type, Func<Schema>> customSchemaMappings,
			IEnumerable<ISchemaFilter> schemaFilters, bool describeAllEnumsAsStrings)
		{
			_jsonSerializerSettings = jsonSerializerSettings;
			_customSchemaMappings = customSchemaMappings;
			_schemaFilters = schemaFilters;
			_describeAllEnumsAsStrings = describeAllEnumsAsStrings;
			Definitions = new Dictionary<string, Schema>();
		}

		public IDictionary<string, Schema> Definitions { get; }

		internal IContractResolver ContractResolver => _jsonSerializerSettings.ContractResolver ?? new DefaultContractResolver();

		/// <summary>
		/// Object types give a reference to their definition, registered on first use; all other types an inline schema.
		/// </summary>
		public Schema GetOrRegister(Type type)
		{
			if (_customSchemaMappings.TryGetValue(type, out var mapping))
				return mapping();

			type = Nullable.GetUnderlyingType(type) ?? type;
			var contract = ContractResolver.ResolveContract(type);

			if (contract is JsonPrimitiveContract)
				return CreatePrimitiveSchema(type);
			if (contract is JsonDictionaryContract dictionaryContract)
				return new Schema { type = "object", additionalProperties = GetOrRegister(dictionaryContract.DictionaryValueType ?? typeof(object)) };
			if (contract is JsonArrayContract arrayContract)
				return new Schema { type = "array", items = GetOrRegister(arrayContract.CollectionItemType ?? typeof(object)) };
			if (contract is JsonObjectContract objectContract && type != typeof(object) && !typeof(JToken).IsAssignableFrom(type))
				return new Schema { @ref = "#/definitions/" + Register(type, objectContract) };
			if (contract is JsonStringContract)
				return new Schema { type = "string" };
			return new Schema { type = "object" };
		}

		private string Register(Type type, JsonObjectContract contract)
		{
			if (_registeredIds.TryGetValue(type, out var id))
				return id;

			id = SchemaIdFor(type);
			_registeredIds[type] = id;
			var schema = new Schema { type = "object", properties = new Dictionary<string, Schema>() };
			Definitions[id] = schema;

			var required = new List<string>();
			foreach (var property in contract.Properties.Where(p => !p.Ignored && (!type.IsInterface || p.DeclaringType == type)))
			{
				var propertySchema = GetOrRegister(property.PropertyType);
				var attributes = property.AttributeProvider?.GetAttributes(true) ?? new List<Attribute>();
				foreach (var attribute in attributes)
				{
					// Only Required, Range and StringLength change the schema here; Swashbuckle
					// also maps RegularExpression to pattern, and MinLength and MaxLength to
					// minLength and maxLength.
					switch (attribute)
					{
						case RequiredAttribute _:
							required.Add(property.PropertyName);
							break;
						case RangeAttribute range:
							propertySchema.minimum = Convert.ToDouble(range.Minimum, CultureInfo.InvariantCulture);
							propertySchema.maximum = Convert.ToDouble(range.Maximum, CultureInfo.InvariantCulture);
							break;
						case StringLengthAttribute length:
							propertySchema.maxLength = length.MaximumLength;
							propertySchema.minLength = length.MinimumLength > 0 ? length.MinimumLength : (int?)null;
							break;
					}
				}
				schema.properties[property.PropertyName] = propertySchema;
			}
			schema.required = required.Any() ? required : null;

			foreach (var filter in _schemaFilters)
				filter.Apply(schema, this, type);
			return id;
		}

		private Schema CreatePrimitiveSchema(Type type)
		{
			if (type.IsEnum)
			{
				var asStrings = _describeAllEnumsAsStrings
					|| type.GetCustomAttributes(typeof(JsonConverterAttribute), true).Cast<JsonConverterAttribute>().Any(a => typeof(StringEnumConverter).IsAssignableFrom(a.ConverterType))
					|| _jsonSerializerSettings.Converters.OfType<StringEnumConverter>().Any();
				if (!asStrings)
					return new Schema { type = "integer", format = "int32", @enum = Enum.GetValues(type).Cast<object>().Select(v => (object)Convert.ToInt64(v)).ToList() };
				// The names keep their declared case here, even where Swashbuckle would camel-case
				// them.
				return new Schema
				{
					type = "string",
					@enum = Enum.GetNames(type).Cast<object>().ToList()
				};
			}

			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean: return new Schema { type = "boolean" };
				case TypeCode.Byte:
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32: return new Schema { type = "integer", format = "int32" };
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64: return new Schema { type = "integer", format = "int64" };
				case TypeCode.Single: return new Schema { type = "number", format = "float" };
				case TypeCode.Double:
				case TypeCode.Decimal: return new Schema { type = "number", format = "double" };
				case TypeCode.DateTime: return new Schema { type = "string", format = "date-time" };
			}
			if (type == typeof(DateTimeOffset))
				return new Schema { type = "string", format = "date-time" };
			if (type == typeof(Guid))
				return new Schema { type = "string", format = "uuid" };
			if (type == typeof(byte[]))
				return new Schema { type = "string", format = "byte" };
			return new Schema { type = "string" };
		}

		/// <summary>
		/// The type's name; a generic type names its arguments in brackets, e.g. BlobStream[VideoStreamInfo].
		/// </summary>
		private static string SchemaIdFor(Type type)
		{
			if (!type.IsGenericType)
				return type.Name;
			var name = type.Name.Substring(0, type.Name.IndexOf('`'));
			return $"{name}[{string.Join(",", type.GetGenericArguments().Select(SchemaIdFor))}]";
		}
	}
}
