/*
 * Worker contract: a setup call taking an optional configuration strategy, and an asynchronous run
 * method taking a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Alsavex.Core.Configuration;

namespace Alsavex.Core.Worker
{
    public interface IWorkerRole
    {
        void InitWorker(IConfigurationStrategy strategy = null);
        Task RunAsync(CancellationToken cancellationToken);
    }
}
