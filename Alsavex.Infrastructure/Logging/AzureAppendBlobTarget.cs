/*
 * An NLog target, registered under the name "AzureAppendBlob", that adds each rendered log event
 * as a line of text to a block blob in Azure Storage. InitializeTarget builds the storage client
 * from ConnectionString. Write then renders the container and blob names for each event and reuses
 * cached references while those names stay the same. It appends by rewriting the whole blob under
 * an optimistic concurrency condition.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using System;
using System.Text;

namespace Alsavex.Infrastructure.Logging
{
    [Target("AzureAppendBlob")]
    public sealed class AzureAppendBlobTarget : TargetWithLayout
    {
        /// <summary>
        /// Set only by InitializeTarget; while it is null, Write drops events.
        /// </summary>
        private CloudBlobClient _client;
        /// <summary>
        /// Cached between writes and replaced only when the rendered container name changes.
        /// </summary>
        private CloudBlobContainer _container;
        /// <summary>
        /// Cached between writes and cleared whenever the container changes, so it always belongs
        /// to _container.
        /// </summary>
        private CloudBlockBlob _blob;

        [RequiredParameter]
        public string ConnectionString { get; set; }

        /// <summary>
        /// A layout rendered per event, so one target can send events to several containers or
        /// blobs.
        /// </summary>
        [RequiredParameter]
        public Layout Container { get; set; }

        [RequiredParameter]
        public Layout BlobName { get; set; }

        protected override void InitializeTarget()
        {
            base.InitializeTarget();

            _client = CloudStorageAccount.Parse(ConnectionString).CreateCloudBlobClient();
        }

        protected override void Write(LogEventInfo logEvent)
        {
            if (_client == null)
                return;

            var containerName = Container.Render(logEvent);
            var blobName = BlobName.Render(logEvent);

            // CreateIfNotExists runs only when the container changes, not on every event.
            if (_container == null || _container.Name != containerName)
            {
                _container = _client.GetContainerReference(containerName);
                _container.CreateIfNotExists();
                // Forces a new blob reference even if the blob name is the same, because the old
                // reference points into the previous container.
                _blob = null;
            }

            if (_blob == null || _blob.Name != blobName)
            {
                _blob = _container.GetBlockBlobReference(blobName);
            }

            _blob.Properties.ContentType = "text/plain";

            // The trailing newline keeps each event on its own line once it is joined to the
            // existing text.
            var log = Layout.Render(logEvent) + Environment.NewLine;

            // Each write downloads the whole blob and uploads it again, so the blob grows without
            // limit. The upload takes place only if no other writer has made or changed the blob
            // since it was read; otherwise the write starts again on the blob as it now is.
            while (true)
            {
                var text = log;
                // A blob that doesn't exist yet must still be absent at upload time. If another
                // writer creates it first, the upload fails with 409.
                var condition = AccessCondition.GenerateIfNotExistsCondition();
                if (_blob.Exists())
                {
                    var currentLogText = _blob.DownloadText(Encoding.UTF8);
                    // The ETag is the one returned by the download. If another writer changed the
                    // blob after that, the upload fails with 412.
                    condition = AccessCondition.GenerateIfMatchCondition(_blob.Properties.ETag);
                    text = currentLogText + log;
                }

                try
                {
                    _blob.UploadText(text, Encoding.UTF8, condition);
                    return;
                }
                catch (StorageException e) when (e.RequestInformation.HttpStatusCode == 409 || e.RequestInformation.HttpStatusCode == 412)
                {
                }
            }
        }
    }
}
