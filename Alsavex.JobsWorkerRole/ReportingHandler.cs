/*
 * Forwards five bus event types (job creation, content acquisition, publishing, job success and
 * final error) to the reporting service, with one Store call per message.
 */
using NServiceBus;
using Alsavex.Core.Reporting;
using Alsavex.Messages.Events;

namespace Alsavex.JobsWorkerRole
{
    public class ReportingHandler :
        IHandleMessages<IJobCreated>,
        IHandleMessages<IContentAcquired>,
        IHandleMessages<IContentPublished>,
        IHandleMessages<IJobSuccess>,
        IHandleMessages<IFinalError>
    {
        /// <summary>
        /// Must be set before any message arrives, since nothing in the class assigns it; if it is
        /// left null, every Handle call throws NullReferenceException.
        /// </summary>
        public ReportingService ReportingService { get; set; }

        public void Handle(IContentAcquired message)
        {
            ReportingService.Store(message);
        }

        public void Handle(IJobCreated message)
        {
            ReportingService.Store(message);
        }

        public void Handle(IContentPublished message)
        {
            ReportingService.Store(message);
        }

        public void Handle(IJobSuccess message)
        {
            ReportingService.Store(message);
        }

        public void Handle(IFinalError message)
        {
            ReportingService.Store(message);
        }
    }
}
