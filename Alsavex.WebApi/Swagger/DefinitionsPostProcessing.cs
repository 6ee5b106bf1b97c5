/*
 * Rewrites the finished Swagger document. It removes helper definitions, then turns the markers
 * that CustomSchemaFilter left on the remaining definitions into real schema content. Flagged
 * basic-job interfaces get the five job properties written out. Publisher-settings subtypes become
 * an allOf of their own properties and the MessagePublisherSettings base, which carries the Type
 * discriminator. Each marker is removed once it has been handled, so none reaches the output.
 */
using Swashbuckle.Swagger;
using System.Web.Http.Description;
using Alsavex.WebApi.Models;
using Schema = Swashbuckle.Swagger.Schema;
using Alsavex.Messages.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Alsavex.WebApi.Swagger
{
  [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification = "Names are not C#-Identifiers.")]
  public class DefinitionsPostProcessing : IDocumentFilter
  {
    public void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer)
    {
      RemoveTypesThatAreNotNeeded(swaggerDoc);

      foreach (var definition in swaggerDoc.definitions)
      {
        var schema = definition.Value;

        FixInterfaceInheritanceForBasicJobProperties(schema);

        FixMessagePublisherSettingsInheritance(schemaRegistry, definition, schema);
      }
    }

    private static void RemoveTypesThatAreNotNeeded(SwaggerDocument swaggerDoc)
    {
      // typeof(BlobStream<>).Name includes a backtick and an arity, so cutting at the backtick
      // gives the bare prefix, which matches the definition key of any generic instantiation.
      var blobStreamName = typeof(BlobStream<>).Name;
      var definitions = swaggerDoc.definitions.Where(definition => definition.Key.StartsWith(blobStreamName.Remove(blobStreamName.IndexOf('`')))
                                                                   || definition.Key == typeof(BlobFileLocation).Name
                                                                   || definition.Key == typeof(VideoStreamInfo).Name
                                                                   || definition.Key == typeof(AudioStreamInfo).Name
                                                                   || definition.Key == typeof(SubtitleStreamInfo).Name
                                                                   || definition.Key == typeof(EncodedFile).Name)
        .Select(definition => definition.Key).ToList();

      // Keys were collected into a list first, so the dictionary is not modified while it is being
      // queried.
      foreach (var definition in definitions)
      {
        swaggerDoc.definitions.Remove(definition);
      }
    }

    private static void FixInterfaceInheritanceForBasicJobProperties(Schema schema)
    {
      if (schema.vendorExtensions.ContainsKey(nameof(IHaveBasicJobProperties)))
      {
        schema.vendorExtensions.Remove(nameof(IHaveBasicJobProperties));

        // Add throws if the schema already has a property with one of these names.
        schema.properties.Add(nameof(JobCreatedResponse.JobId),
          new Schema
          {
            type = "string",
            format = "uuid",
            description = "Unique ID of the encoding job. It might be given as job input parameter. If it is omitted, a random one will be generated at the start."
          });

        schema.properties.Add(nameof(JobCreatedResponse.TenantId),
          new Schema
          {
            type = "string",
            description = "The name of the API user."
          });

        schema.properties.Add(nameof(JobCreatedResponse.ExternalId),
          new Schema
          {
            type = "string",
            description = "This ID field can be used to map the encoding job to some external item (e.g. database ID or video name)."
          });

        schema.properties.Add(nameof(JobCreatedResponse.ExternalType),
          new Schema
          {
            type = "string",
            description = "This Type field can be used to map the encoding job to some external item type (e.g. movie, trailer or episode)."
          });

        schema.properties.Add(nameof(JobCreatedResponse.ExternalProvider),
          new Schema
          {
            type = "string",
            description = "This Provider field can be used to map the encoding job to some external provider (e.g. content provider ABC or XYZ)."
          });
      }
    }

    private static void FixMessagePublisherSettingsInheritance(SchemaRegistry schemaRegistry, KeyValuePair<string, Schema> definition, Schema schema)
    {
      if (definition.Value.vendorExtensions.ContainsKey(nameof(MessagePublisherSettings)))
      {
        definition.Value.vendorExtensions.Remove(nameof(MessagePublisherSettings));
        // The new schema shares, rather than copies, the original properties dictionary and
        // required list, so the removals below change them too. The original schema's references
        // are cleared afterwards, which leaves the subtype-only part inside allOf.
        var messagePublisherSettingsSchema = new Schema
        {
          required = schema.required,
          type = schema.type,
          properties = schema.properties
        };

        // Type is dropped from the subtype part because the base schema already declares it as the
        // discriminator.
        messagePublisherSettingsSchema.properties.Remove(nameof(MessagePublisherSettings.Type));
        messagePublisherSettingsSchema.required.Remove(nameof(MessagePublisherSettings.Type));

        // The subtype becomes the composition of its own fields and the base schema returned by
        // the registry, which is the form Swagger 2.0 uses for discriminator-based inheritance.
        schema.allOf = new List<Schema>
        {
          messagePublisherSettingsSchema,
          schemaRegistry.GetOrRegister(typeof(MessagePublisherSettings)),
        };

        // Type, required and properties are nulled so that they exist only inside allOf.
        schema.required = null;
        schema.type = null;

        schema.properties = null;
      }
    }
  }
}
