/*
 * Stores job reports. It reads them by tenant, by tenant and period, by period across tenants, or
 * as one job of a tenant, and it adds, updates and removes all items.
 */
using System;
using System.Collections.Generic;
using Alsavex.Messages.Core;

namespace Alsavex.Core.Reporting
{
    public interface IReportingStorage
    {
        IEnumerable<JobReporting> Get(string tenantId);
        IEnumerable<JobReporting> Get(string tenantId, DateTimeOffset startPeriod, DateTimeOffset endPeriod);
        IEnumerable<JobReporting> Get(DateTimeOffset startPeriod, DateTimeOffset endPeriod);
        JobReporting Get(string tenantId, Guid jobId);
        void Add(JobReporting jobReporting);
        void Update(JobReporting jobReporting);
        void RemoveAllItems();
    }
}
