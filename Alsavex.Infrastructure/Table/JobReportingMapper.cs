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

        public static JobReportingEntity Convert(JobReporting entity)
        {
            return new JobReportingEntity
            {
                PartitionKey = entity.TenantId,
                RowKey = entity.JobId.ToString(),
                ExternalId = entity.ExternalId,
                ExternalType = entity.ExternalType,
                ExternalProvider = entity.ExternalProvider,
                AcquiredFilesSizeInBytes = entity.AcquiredFilesSizeInBytes,
                PublishedFilesSizeInBytes = entity.PublishedFilesSizeInBytes,
                JobStartTime = entity.JobStartTime,
                JobFinishedTime = entity.JobFinishedTime,
                VideoFormat = entity.VideoFormat.ToString(),
                OutputFormat = entity.OutputFormat.ToString(),
                EncodingOptimizedFor = entity.EncodingOptimizedFor.ToString(),
                Success = entity.Success
            };
        }
    }
}
