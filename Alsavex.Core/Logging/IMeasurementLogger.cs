/*
 * Records one timed operation with its transaction, processing unit, client, file and media
 * details; filesCount may be null.
 */
namespace Alsavex.Core.Logging
{
    public interface IMeasurementLogger
    {
        void Log(string transactionId, string processingUnit, string operation, long spentTime, string client, string file, string size,
            string location, string type, string bitrate, int? filesCount);
    }
}
