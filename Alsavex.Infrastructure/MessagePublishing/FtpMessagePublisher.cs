/*
 * Publishes job events to a folder on an FTPS server given by the settings URI. A success event or
 * a final error event is written to its configured file. Progress events are dropped, and a
 * job-created event is appended to a log file. Every other event is dropped. The checks run in
 * that order and stop at the first match, so the order decides which file an event reaches.
 */
using System;
using Alsavex.Core.MessagePublishing;
using Alsavex.Core.Validation;
using Alsavex.Core.Processing;
using Alsavex.Core.Text;
using Alsavex.Core.Extensions;
using Alsavex.Infrastructure.Ftp;
using Alsavex.Messages.Core;
using Alsavex.Messages.Events;

namespace Alsavex.Infrastructure.MessagePublishing
{
    internal class FtpMessagePublisher : IMessagePublishingProvider
    {
        public void Publish(string messageBody, Type messageType, string messageTypeName, IMessagePublisherSettings publisherSettings)
        {
            Validator.Argument.ValidateIsNotNull(messageBody, nameof(messageBody));
            Validator.Argument.ValidateIsNotNull(publisherSettings, nameof(publisherSettings));

            var settings = publisherSettings as FtpMessagePublisherSettings;
            Validator.Argument.ValidateIsNotNull(settings, nameof(FtpMessagePublisherSettings), "The message publisher setting is incorrect.");

            // UriPath must be an absolute URI; otherwise the Uri constructor throws.
            var uri = new Uri(settings.UriPath);

            var outputFolder = Uri.UnescapeDataString(uri.AbsolutePath.Trim('/'));

            // A new client is created for each publish.
            var ftpsClient = new FtpsClient(uri, settings.CredentialsName, settings.CredentialsSecret);

            // Check for success event
            if (typeof(IJobSuccess).IsAssignableFrom(messageType) && !string.IsNullOrEmpty(settings.SuccessFileName))
            {
                ftpsClient.WriteFile(outputFolder.AppendToUrl(settings.SuccessFileName), messageBody, ProcessingToken.None);
                return;
            }

            // Check for final error event
            if (typeof(IFinalError).IsAssignableFrom(messageType) && !string.IsNullOrEmpty(settings.ErrorFileName))
            {
                ftpsClient.WriteFile(outputFolder.AppendToUrl(settings.ErrorFileName), messageBody, ProcessingToken.None);
                return;
            }

            if (typeof(IFileAquisitionProgress).IsAssignableFrom(messageType) ||
                typeof(IEncodingProgress).IsAssignableFrom(messageType) ||
                typeof(IFilesPublishedProgress).IsAssignableFrom(messageType))
                return; // Ignore progress messages for now, too much noise

            // Append to log file if specified
            if (!string.IsNullOrEmpty(settings.LogFileName))
            {
                // Only job creation gets appended to the log file
                if (typeof(IJobCreated).IsAssignableFrom(messageType))
                {
                    // Each log entry is the type name, the UTC time in round-trip "o" format, a
                    // colon and a newline, then the body, then a blank line that separates it from
                    // the next entry.
                    var fileContent = $"{messageTypeName} ({DateTime.UtcNow.ToString("o")}):{Environment.NewLine}{messageBody}{Environment.NewLine}{Environment.NewLine}";
                    ftpsClient.AppendToFile(outputFolder.AppendToUrl(settings.LogFileName), fileContent, ProcessingToken.None);
                }
            }
        }
    }
}
