/*
 * Converts job reports in both directions between the message type and its table row. The tenant
 * id goes to PartitionKey and the job GUID to RowKey as its string. Enum fields are written as
 * member names and read back through EnumConverter, with one enum value passed in per field. Every
 * other field is copied unchanged both ways.
 */
using System;
using Alsavex.Core.Extensions;
using Alsavex.Messages;
using Alsavex.Messages.Core;

namespace Alsavex.Infrastructure.Table
{
    public static class JobReportingMapper
    {
        public static JobReporting Convert(JobReportingEntity entity)
        {
            return new JobReporting
            {
                TenantId = entity.PartitionKey,
                JobId = new Guid(entity.RowKey),
                ExternalId = entity.ExternalId,
                ExternalType = entity.ExternalType,
                ExternalProvider = entity.ExternalProvider,
                AcquiredFilesSizeInBytes = entity.AcquiredFilesSizeInBytes,
                PublishedFilesSizeInBytes = entity.PublishedFilesSizeInBytes,
                JobStartTime = entity.JobStartTime,
                JobFinishedTime = entity.JobFinishedTime,
                VideoFormat = EnumConverter.ConvertToEnum(entity.VideoFormat, VideoFormat.H264),
                OutputFormat = EnumConverter.ConvertToEnum(entity.OutputFormat, OutputFormat.Dash),
                EncodingOptimizedFor = EnumConverter.ConvertToEnum(entity.EncodingOptimizedFor, OptimizeFor.Quality),
                Success = entity.Success
            };
        }

        public static JobReportingEntity Convert(JobReporting jobReporting)
        {
            return new JobReportingEntity
            {
                PartitionKey = jobReporting.TenantId,
                RowKey = jobReporting.JobId.ToString(),
                ExternalId = jobReporting.ExternalId,
                ExternalType = jobReporting.ExternalType,
                ExternalProvider = jobReporting.ExternalProvider,
                AcquiredFilesSizeInBytes = jobReporting.AcquiredFilesSizeInBytes,
                PublishedFilesSizeInBytes = jobReporting.PublishedFilesSizeInBytes,
                JobStartTime = jobReporting.JobStartTime,
                JobFinishedTime = jobReporting.JobFinishedTime,
                VideoFormat = jobReporting.VideoFormat.ToString(),
                OutputFormat = jobReporting.OutputFormat.ToString(),
                EncodingOptimizedFor = jobReporting.EncodingOptimizedFor.ToString(),
                Success = jobReporting.Success
            };
        }
    }
}
