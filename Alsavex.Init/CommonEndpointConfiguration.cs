/*
 * Applies the NServiceBus endpoint settings shared by every service: message conventions from
 * namespaces, Rijndael encryption of every string property, a second-level retry policy, assembly
 * scanning, the Azure Storage Queue transport, a custom persistence and a ten-minute transaction
 * timeout. ApplyDefaultConfigurations changes the BusConfiguration it is given and returns that
 * same instance. The retry policy reads two message headers through the extension methods
 * NumberOfRetries and ExceptionTypeName.
 */
namespace Alsavex.Init
{
    using System;
    using Core;
    using Core.Validation;
    using global::NServiceBus;

    internal static class CommonEndpointConfiguration
    {
        internal static BusConfiguration ApplyDefaultConfigurations(BusConfiguration configuration)
        {
            // Every string-typed property of a message is marked for encryption, and the Rijndael
            // encryption service enabled next does the work.
            DefineMessageTypes(configuration.Conventions())
                .DefiningEncryptedPropertiesAs(p => p.PropertyType == typeof(string));

            configuration.RijndaelEncryptionService();

            configuration
                .TimeToWaitBeforeTriggeringCriticalErrorOnTimeoutOutages(TimeSpan.FromHours(12));

            configuration.SecondLevelRetries()
                .CustomRetryPolicy(transportMessage =>
                {
                    // A handler that fails with NoRetriesException gets no second-level retries at
                    // all, because TimeSpan.MinValue tells the policy to give up.
                    if (transportMessage.ExceptionTypeName() == typeof(NoRetriesException).FullName)
                    {
                        return TimeSpan.MinValue;
                    }
                    else
                    {
                        // Any other failure gets at most three second-level retries, five seconds
                        // apart. A retries header of 0, 1 or 2 means another try, and a header of
                        // 3 ends the retries.
                        if (transportMessage.NumberOfRetries() >= 3)
                        {
                            return TimeSpan.MinValue;
                        }
                        else
                        {
                            return TimeSpan.FromSeconds(5);
                        }
                    }
                });

            // Every assembly except Alsavex.MediaProcessing.dll is scanned for handlers and
            // message types.
            configuration.AssembliesToScan(AllAssemblies.Except("Alsavex.MediaProcessing.dll"));
            
            configuration.UseTransport<AzureStorageQueueTransport>()
                .ConnectionString(Core.Configuration.AlsavexConfigurationManager.AzureStorageConnection);

            configuration.UsePersistence<Infrastructure.NServiceBus.CustomAzureStoragePersistence>();

            configuration.Transactions()
                .DefaultTimeout(TimeSpan.FromMinutes(10));

            return configuration;
        }

        /// <summary>
        /// Only types under a Alsavex.Messages namespace count as messages; the namespace suffix
        /// decides whether a type is a command, an event or a request/response message.
        /// </summary>
        internal static ConventionsBuilder DefineMessageTypes(ConventionsBuilder conventionsBuilder)
        {
            // For example, a type in Alsavex.Messages.Jobs.Commands is a command. A type in an
            // Alsavex.Messages namespace that ends in none of the three suffixes is not a message
            // of any kind, and types without a namespace are excluded.
            conventionsBuilder
                .DefiningCommandsAs(t => t.Namespace != null && t.Namespace.StartsWith("Alsavex.Messages") && t.Namespace.EndsWith("Commands"))
                .DefiningEventsAs(t => t.Namespace != null && t.Namespace.StartsWith("Alsavex.Messages") && t.Namespace.EndsWith("Events"))
                .DefiningMessagesAs(t => t.Namespace != null && t.Namespace.StartsWith("Alsavex.Messages") && t.Namespace.EndsWith("RequestResponse"));

            return conventionsBuilder;
        }

        internal static int NumberOfRetries(this TransportMessage transportMessage)
        {
            string retryNumberHeader;
            // A missing header counts as zero retries. A header value that is not an integer makes
            // int.Parse throw.
            return transportMessage.Headers.TryGetValue("NServiceBus.Retries", out retryNumberHeader) ? int.Parse(retryNumberHeader) : 0;
        }

        internal static string ExceptionTypeName(this TransportMessage transportMessage)
        {
            return transportMessage.Headers["NServiceBus.ExceptionInfo.ExceptionType"];
        }
    }
}
