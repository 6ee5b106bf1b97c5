/*
 * Runs infrastructure classes against the storage account named by the AzureStorageAccount
 * setting. It covers saga persistence with concurrency checks, encrypted blob upload and download,
 * blob listing, NLog append-blob logging from two instances at once, the reporting and tenant
 * tables, outgoing message validation, event publishing to several queue kinds, and the
 * idle-instance shutdown handshake. Most tests use GUID-named rows, containers or ids so they can
 * share the emulator with other runs. Queues shared by name are read through StorageQueues.Take,
 * which deletes only the message it matches. The static constructor sets the configuration
 * strategy before any test builds a service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Queue;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using NLog.Config;
using NServiceBus.Saga;
using Alsavex.Core.Configuration;
using Alsavex.Core.Processing;
using Alsavex.Core.Reporting;
using Alsavex.Core.Tenant;
using Alsavex.Core.Validation;
using Alsavex.Infrastructure.Blob;
using Alsavex.Infrastructure.CloudManagement;
using Alsavex.Infrastructure.Logging;
using Alsavex.Infrastructure.MessagePublishing;
using Alsavex.Infrastructure.NServiceBus;
using Alsavex.Infrastructure.Table;
using Alsavex.Init;
using Alsavex.Messages;
using Alsavex.Messages.Commands;
using Alsavex.Messages.Core;
using Alsavex.Messages.Events;
using Alsavex.Messages.Queue;
using Xunit;

namespace Alsavex.Tests.Infrastructure
{
    public class InfrastructureTests
    {
        /// <summary>
        /// Parsed from the same connection string the services are given, so the tests inspect the
        /// storage those services wrote to.
        /// </summary>
        private static readonly CloudStorageAccount Account = CloudStorageAccount.Parse(StorageQueues.Connection);

        /// <summary>
        /// The ?? keeps a strategy that other code in the same process has already set, and sets
        /// the config-file strategy only if none exists.
        /// </summary>
        static InfrastructureTests()
        {
            // The settings of tests/App.config, as the Web API reads them.
            AlsavexConfigurationManager.Strategy = AlsavexConfigurationManager.Strategy ?? new ConfigFileConfigurationStrategy();
        }

        /// <summary>
        /// Holds a dictionary, a nested settings object and a list typed by interface, so the
        /// persister has to serialize complex members and keep the concrete class of each publisher
        /// setting.
        /// </summary>
        public class TestSagaData : ContainSagaData
        {
            public Guid JobId { get; set; }
            public bool Done { get; set; }
            public Dictionary<Guid, bool> Encodings { get; set; }
            public ContentLocationSettings Location { get; set; }
            public List<IMessagePublisherSettings> MessagePublishers { get; set; }
        }

        [Fact]
        public void SagaPersisterKeepsComplexMembersFindsTheSagaByItsPropertyAndRefusesStaleUpdates()
        {
            var persister = new CustomAzureSagaPersister(Account, true);
            var encodingId = Guid.NewGuid();
            var saga = new TestSagaData
            {
                Id = Guid.NewGuid(),
                JobId = Guid.NewGuid(),
                Encodings = new Dictionary<Guid, bool> { [encodingId] = false },
                Location = new ContentLocationSettings { Provider = StorageProvider.AzureBlob, UriPath = "https://a/b" },
                MessagePublishers = new List<IMessagePublisherSettings>
                {
                    new AzureStorageQueueMessagePublisherSettings { Connection = "c", Format = MessagePublishingFormat.Text },
                    new FtpMessagePublisherSettings { UriPath = "ftps://127.0.0.1/x" }
                }
            };
            persister.Save(saga);

            // The saga is looked up by property name and value, the way a saga is correlated on
            // JobId.
            var found = persister.Get<TestSagaData>(nameof(TestSagaData.JobId), saga.JobId);
            Assert.Equal(saga.Id, found.Id);
            Assert.Equal(StorageProvider.AzureBlob, found.Location.Provider);
            // The list is typed by interface, so getting back the concrete classes in order shows
            // that their type information was stored with them.
            Assert.IsType<AzureStorageQueueMessagePublisherSettings>(found.MessagePublishers[0]);
            Assert.Equal(MessagePublishingFormat.Text, found.MessagePublishers[0].Format);
            Assert.IsType<FtpMessagePublisherSettings>(found.MessagePublishers[1]);

            // A second copy loaded before the update; once found has been written, this copy's
            // stored version is out of date.
            var concurrent = persister.Get<TestSagaData>(saga.Id);
            found.Encodings[encodingId] = true;
            found.Done = true;
            persister.Update(found);
            // Writing the out-of-date copy has to fail with a StorageException and leave the first
            // update in place, which the next lines check.
            Assert.ThrowsAny<StorageException>(() => persister.Update(concurrent));
            var updated = persister.Get<TestSagaData>(saga.Id);
            Assert.True(updated.Done);
            Assert.True(updated.Encodings[encodingId]);

            // After Complete, both lookups, by id and by JobId, return null.
            persister.Complete(updated);
            Assert.Null(persister.Get<TestSagaData>(saga.Id));
            Assert.Null(persister.Get<TestSagaData>(nameof(TestSagaData.JobId), saga.JobId));
        }

        [Fact]
        public async Task InternalBlobsAreEncryptedAtRestAndReadBackPlain()
        {
            var client = new AzureBlobStorageClient(StorageQueues.Connection, AzureBlobEncryptionFactory.Internal());
            // 100000 bytes of i mod 251, so byte 251 is 0 again: a known pattern to compare after
            // the round trip.
            var plain = Enumerable.Range(0, 100000).Select(i => (byte)(i % 251)).ToArray();
            var target = new BlobFileLocation("infrastructure-tests", "clip.mp4", Guid.NewGuid().ToString());

            await client.UploadFile(target, new MemoryStream(plain), ProcessingToken.None);

            var blob = Account.CreateCloudBlobClient().GetContainerReference(target.ContainerName).GetBlockBlobReference(target.RelativeFilePath());
            blob.FetchAttributes();
            // The content type is expected to follow the .mp4 extension of the file name.
            Assert.Equal("video/mp4", blob.Properties.ContentType);
            var stored = new MemoryStream();
            blob.DownloadToStream(stored);
            // Read straight from storage without the client's decryption, the bytes must differ
            // from the plain ones; Take limits the comparison to the plain length in case the
            // stored form is longer.
            Assert.NotEqual(plain, stored.ToArray().Take(plain.Length));

            var local = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "clip.mp4");
            // The target sits in a new GUID directory that does not exist yet, so the test expects
            // DownloadFile to create it.
            await client.DownloadFile(target, local, ProcessingToken.None);
            Assert.Equal(plain, File.ReadAllBytes(local));
            client.Delete(target);
            Assert.False(client.FileExists(target));
        }

        /// <summary>
        /// Carries only the values the reporting test sets; the other members stay null or zero.
        /// </summary>
        private class FinalError : IFinalError
        {
            public Guid JobId { get; set; }
            public string TenantId { get; set; }
            public string ExternalId { get; set; }
            public string ExternalType { get; set; }
            public string ExternalProvider { get; set; }
            public string ExceptionMessage { get; set; }
            public string PublicMessage { get; set; }
            public int ErrorCode { get; set; }
            public string StackTrace { get; set; }
            public string MessageBody { get; set; }
        }

        [Fact]
        public void AFinalErrorWithoutCreationRecordIsReportedAsFailedJob()
        {
            var storage = new ReportingTableStorage(StorageQueues.Connection);
            // A GUID tenant id makes this the only report under that tenant, which the Single
            // check below relies on.
            var error = new FinalError { JobId = Guid.NewGuid(), TenantId = "reporting-" + Guid.NewGuid().ToString("N"), ExceptionMessage = "x" };
            // Starts a second early so the time-range query still covers a report stamped just as
            // Store runs.
            var before = DateTimeOffset.UtcNow.AddSeconds(-1);

            // No job-created record was stored for this job, yet Store has to write a report and
            // mark it failed.
            new ReportingService(storage, null).Store(error);

            var report = storage.Get(error.TenantId, error.JobId);
            Assert.False(report.Success);
            // The report must also be found by time range and by tenant.
            Assert.Contains(storage.Get(before, DateTimeOffset.UtcNow.AddMinutes(1)), r => r.JobId == error.JobId);
            Assert.Single(storage.Get(error.TenantId));
        }

        [Fact]
        public void TenantsAreFoundByTheirSecretWithRoleAndThumbprints()
        {
            var storage = new ApiTenantTableStorage(StorageQueues.Connection);
            var secret = Guid.NewGuid();
            // Thumbprints are given in mixed case, with a space inside one and ';' between them.
            storage.Add(new Alsavex.Core.Tenant.ApiTenant { Name = "tenant-" + secret.ToString("N"), TenantId = secret, TenantRole = TenantRole.Admin, TrustedCertificateThumbprints = "ab cd;EF01" });

            var tenant = storage.GetTenant(secret);

            Assert.Equal("tenant-" + secret.ToString("N"), tenant.Name);
            Assert.Equal(TenantRole.Admin, tenant.TenantRole);
            // The tenant is expected to split on ';', drop spaces and upper-case, so "ab cd"
            // becomes "ABCD".
            Assert.Equal(new[] { "ABCD", "EF01" }, tenant.GetTrustedCertificateThumbprints());
            // An unknown secret gives null rather than an exception.
            Assert.Null(storage.GetTenant(Guid.NewGuid()));
        }

        [Fact]
        public void InvalidOutgoingMessagesAreRefusedWithEveryFailure()
        {
            var mutator = new ValidationMessageMutator();
            var job = new SubmitJob
            {
                JobId = Guid.NewGuid(),
                ContentAcquisition = new ContentLocationSettings { Provider = StorageProvider.AzureBlob },
                ContentProcessing = new ContentProcessingSettings(),
                ContentPublishing = new ContentLocationSettings { Provider = StorageProvider.AzureBlob, UriPath = "https://a/b" }
            };

            // The job lacks TenantId and ContentAcquisition.UriPath; the single exception names
            // both, so the mutator collects every failure before throwing.
            var error = Assert.Throws<ContractException>(() => mutator.MutateOutgoing(job));

            Assert.Contains("Tenant", error.PublicMessage);
            Assert.Contains("UriPath", error.PublicMessage);
            job.TenantId = "tenant1";
            job.ContentAcquisition.UriPath = "https://a/c";
            // Once valid, the job passes and the mutator returns the same instance.
            Assert.Same(job, mutator.MutateOutgoing(job));
        }

        private class JobSuccess : IJobSuccess
        {
            public Guid JobId { get; set; }
            public string TenantId { get; set; }
            public string ExternalId { get; set; }
            public string ExternalType { get; set; }
            public string ExternalProvider { get; set; }
            public string RelativePublishStoragePath { get; set; }
            public string ManifestFileName { get; set; }
        }

        [Fact]
        public void EventsReachStorageQueuesAndServiceBusQueuesAndTopicsInTheirFormat()
        {
            var success = new JobSuccess { JobId = Guid.NewGuid(), TenantId = "tenant1", RelativePublishStoragePath = "out/job", ManifestFileName = "manifest.mpd" };
            var jobId = success.JobId.ToString();

            // Every publisher gets the storage emulator's connection string, and all three results
            // are read back from storage queues: jobsuccessqueue for both queues and
            // jobsuccesstopic for the topic.
            new MessagePublisher().Publish(success, new List<IMessagePublisherSettings>
            {
                new AzureStorageQueueMessagePublisherSettings { Connection = StorageQueues.Connection, Format = MessagePublishingFormat.Json },
                new AzureServiceBusQueueMessagePublisherSettings { Connection = StorageQueues.Connection, Format = MessagePublishingFormat.Text },
                new AzureServiceBusTopicsMessagePublisherSettings { Connection = StorageQueues.Connection, Format = MessagePublishingFormat.Json }
            });

            // A storage queue holds the formatted body; a Service Bus queue or topic holds the
            // brokered message with its properties.
            var json = JObject.Parse(StorageQueues.Take("jobsuccessqueue", m => m.Contains(jobId) && !m.Contains("OriginalMessageType")));
            // Both queue publishers write to jobsuccessqueue, so the absence of
            // OriginalMessageType in the filter above selects the storage queue's plain JSON body.
            Assert.Equal("manifest.mpd", (string)json["ManifestFileName"]);
            var text = JObject.Parse(StorageQueues.Take("jobsuccessqueue", m => m.Contains(jobId) && m.Contains("OriginalMessageType")));
            Assert.Equal("JobSuccess", (string)text["Properties"]["OriginalMessageType"]);
            // The Text format gives a readable sentence as the body instead of JSON.
            Assert.StartsWith("SUCCESS: Finished the job", (string)text["Body"]);
            var topic = JObject.Parse(StorageQueues.Take("jobsuccesstopic", m => m.Contains(jobId)));
            // The topic message's Body is itself a JSON string, so it is parsed a second time.
            Assert.Equal(jobId, (string)JObject.Parse((string)topic["Body"])["JobId"]);
        }

        // Blob listing and blob logging

        [Fact]
        public void AFolderOfMoreBlobsThanOneListingSegmentHoldsIsListedWhole()
        {
            var container = Account.CreateCloudBlobClient().GetContainerReference("listing-" + Guid.NewGuid().ToString("N"));
            container.Create();
            // 130 blobs under job/ is more than the test name says one listing segment holds, so
            // the client has to follow the continuation to list them all.
            for (var i = 0; i < 130; i++)
                container.GetBlockBlobReference($"job/file{i}.ts").UploadText("x");

            var files = new AzureBlobStorageClient(StorageQueues.Connection, AzureBlobEncryptionFactory.Internal()).GetFiles(new BlobLocation(container.Name, "job"));

            // All 130 names must come back; counting distinct names keeps a segment read twice
            // from making up for one that is missing.
            Assert.Equal(130, files.Select(file => file.FileName).Distinct().Count());
            container.Delete();
        }

        [Fact]
        public void TwoServiceInstancesLoggingToTheSameBlobAtOnceKeepEachOthersLines()
        {
            var container = "logs" + Guid.NewGuid().ToString("N");
            // Two LogFactory objects, each with its own configuration, behave like two service
            // processes writing the same blob.
            var instances = Enumerable.Range(0, 2).Select(_ => new LogFactory(new LoggingConfiguration())).ToList();
            foreach (var instance in instances)
            {
                // Both write to the same container and blob, and the layout is the bare message so
                // the lines can be compared as written.
                instance.Configuration.AddRuleForAllLevels(new AzureAppendBlobTarget { ConnectionString = StorageQueues.Connection, Container = container, BlobName = "20260101", Layout = "${message}" });
                instance.ReconfigExistingLoggers();
            }

            // Parallel.For runs the two instances at the same time so their appends overlap.
            Parallel.For(0, 2, i =>
            {
                var logger = instances[i].GetLogger("service");
                for (var line = 0; line < 20; line++)
                    logger.Info($"instance {i} line {line}");
            });

            var blob = Account.CreateCloudBlobClient().GetContainerReference(container).GetBlockBlobReference("20260101");
            var lines = blob.DownloadText().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // 2 instances × 20 lines gives 40 distinct texts, so any line lost when one append
            // overwrites another lowers this count.
            Assert.Equal(40, lines.Distinct().Count());
            instances.ForEach(instance => instance.Dispose());
            blob.Container.Delete();
        }

        // The idle instance manager's shutdown request and answer queues.

        [Fact]
        public void AnIdleInstanceSendsOneShutdownRequestAndFindsItsAnswerBehindAnother()
        {
            var queues = Account.CreateCloudQueueClient();
            var requests = queues.GetQueueReference("instance-remove-request");
            var responses = queues.GetQueueReference("instance-remove-response");
            requests.CreateIfNotExists();
            // These queue names are fixed and shared across runs, so leftovers are cleared before
            // the test.
            requests.Clear();
            responses.CreateIfNotExists();
            responses.Clear();
            // The test expects that with TimeSpan.Zero as the first argument the first
            // NotifyIfIdle already sends a request.
            var manager = new AzureIdleInstanceManager(TimeSpan.Zero, StorageQueues.Connection, "idle-test");

            manager.NotifyIfIdle();
            // A second call must not send another request, which the null check below confirms.
            manager.NotifyIfIdle();
            var request = JsonConvert.DeserializeObject<InstanceRemoveRequest>(requests.GetMessage().AsString);
            Assert.Null(requests.GetMessage());

            // An answer for another instance goes first, so the manager has to pass it by to reach
            // its own.
            responses.AddMessage(new CloudQueueMessage(JsonConvert.SerializeObject(new InstanceRemoveResponse { Id = Guid.NewGuid().ToString(), CanShutdown = true })));
            responses.AddMessage(new CloudQueueMessage(JsonConvert.SerializeObject(new InstanceRemoveResponse { Id = request.Id, CanShutdown = true })));
            // Its own answer with CanShutdown true makes CanContinue false.
            Assert.False(manager.CanContinue);
            // Its own answer was taken and deleted; the other instance's stays.
            responses.FetchAttributes();
            // ApproximateMessageCount is refreshed only by FetchAttributes, and it must show the
            // one foreign answer left behind.
            Assert.Equal(1, responses.ApproximateMessageCount);
        }
    }
}
