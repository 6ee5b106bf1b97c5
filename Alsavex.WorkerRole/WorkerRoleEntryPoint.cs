/*
 * Base for an Azure worker role that repeatedly asks a derived worker for work. OnStart subscribes
 * to role environment events; Run builds the resolver and worker through InitWorker, then blocks
 * on RunAsync, which polls the worker about once a second, rebuilds it when configuration changes
 * and reports idle or busy rounds to the idle instance manager. OnStop cancels the shared token
 * source and waits for the event that Run sets on exit. Derived classes supply RoleName and
 * CreateWorker. LifecycleLogger and IdleInstanceManager are used without null checks, so they must
 * be assigned before OnStart and Run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.ServiceRuntime;
using System.Linq;
using System.Net;
using NServiceBus;
using Alsavex.Core.CloudManagement;
using Alsavex.Core.Configuration;
using Alsavex.Core.Logging;
using Alsavex.Core.Text;
using Alsavex.Core.Worker;
using Alsavex.Init;
using AppDomain = System.AppDomain;

namespace Alsavex.WorkerRole
{
    public interface IWorker : IDisposable
    {
        /// <summary>
        /// RunAsync reads the result: false leads to NotifyIfIdle, and true resets the idle time.
        /// </summary>
        Task<bool> StartNewWorkIfThereIsAny(CancellationToken token);
    }

    public abstract class WorkerRoleEntryPoint : RoleEntryPoint, IWorkerRole
    {
        /// <summary>
        /// Cancelled by OnStop, and its token is the one Run hands to RunAsync, so cancelling it
        /// ends the polling loop.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Set in Run's finally block whether RunAsync ends normally or throws, so OnStop's WaitOne
        /// returns in both cases.
        /// </summary>
        private readonly ManualResetEvent _runCompleteEvent = new ManualResetEvent(false);
        private bool _isDisposed;

        protected abstract string RoleName { get; }

        /// <summary>
        /// Replaced on every InitWorker call, and the private setter keeps other classes from
        /// swapping it.
        /// </summary>
        protected IWorker Worker { get; private set; }
        protected DependencyResolver DependencyResolver { get; set; }
        protected IIdleInstanceManager IdleInstanceManager { get; set; }
        protected IServiceLifecycleLogger LifecycleLogger { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected abstract IWorker CreateWorker();

        public async Task RunAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // While CanContinue is false, the loop neither checks configuration nor asks for
                // work.
                if (!IdleInstanceManager.CanContinue)
                {
                    // Waits for the shutdown answer one second at a time instead of spinning.
                    await Task.WhenAny(Task.Delay(1000, cancellationToken));
                    continue;
                }

                // Rebuilds the resolver and worker before the next request for work, calling
                // InitWorker with no strategy.
                if (AlsavexConfigurationManager.ConfigurationChanged)
                {
                    InitWorker();
                }

                bool executedWork = await Worker.StartNewWorkIfThereIsAny(cancellationToken);

                if (!executedWork)
                {
                    IdleInstanceManager.NotifyIfIdle();
                }
                else
                {
                    IdleInstanceManager.ResetIdleTime(true);
                }

                // One-second pause between rounds. The token also cuts the pause short on stop,
                // and the loop then ends without an exception.
                await Task.WhenAny(Task.Delay(1000, cancellationToken));
            }
        }

        /// <summary>
        /// Disposes the previous worker and resolver before building new ones, so repeated calls
        /// from RunAsync don't leave old instances undisposed. The strategy is passed unchanged to
        /// InfrastructureInitializer.
        /// </summary>
        public void InitWorker(IConfigurationStrategy strategy = null)
        {
            if (Worker != null)
                Worker.Dispose();

            if (DependencyResolver != null)
                DependencyResolver.Dispose();

            DependencyResolver = InfrastructureInitializer.InitWithPublishOnlyServiceBus(RoleName, strategy);
            Worker = CreateWorker();
        }

        public override void Run()
        {
            LifecycleLogger.Info($"{RoleName} is running");

            // Hooked before InitWorker, so unhandled exceptions from then on reach the lifecycle
            // logger.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
            // Raises the default connection limit from the 12 set in OnStart to 40 once the role
            // runs.
            ServicePointManager.DefaultConnectionLimit = 40;
            try
            {
                LifecycleLogger.Info($"Init worker for {RoleName}.");
                InitWorker();

                LifecycleLogger.Info($"Running worker for {RoleName}.");
                // Wait blocks the Run thread until the loop ends, and a failure inside RunAsync
                // arrives here wrapped in an AggregateException that is logged and rethrown.
                RunAsync(_cancellationTokenSource.Token).Wait();
            }
            catch (Exception e)
            {
                LifecycleLogger.Fatal($"Exception in the run method of the worker for {RoleName}.", e);
                throw;
            }
            finally
            {
                _runCompleteEvent.Set();
            }
        }

        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // If ExceptionObject is not an Exception, the as cast passes null to the logger.
            LifecycleLogger.Unhandled(e.ExceptionObject as Exception);
        }

        public override bool OnStart()
        {
            ServicePointManager.DefaultConnectionLimit = 12;
            RoleEnvironment.Changing += RoleEnvironmentChanging;
            RoleEnvironment.Changed += RoleEnvironmentOnChanged;

            LifecycleLogger.Info($"{RoleName} has been started");

            return base.OnStart();
        }

        private void RoleEnvironmentChanging(object sender, RoleEnvironmentChangingEventArgs e)
        {
            // Leaving Cancel false applies the change to the running instance instead of recycling
            // it, after which the Changed event fires.
            e.Cancel = false;
        }

        private void RoleEnvironmentOnChanged(object sender, RoleEnvironmentChangedEventArgs e)
        {
            // OfType keeps only configuration setting changes and drops other kinds of change.
            var changes = e.Changes.OfType<RoleEnvironmentConfigurationSettingChange>().ToList();

            LifecycleLogger.Info($"Configuration values changed ({changes.ToSeparatedString(change => change.ConfigurationSettingName)}). " +
                                  $"The values from AlsavexConfigurationManager are now for connection \"{DescribeSecret(AlsavexConfigurationManager.AzureStorageConnection)}\", " +
                                  $"encryption \"{DescribeSecret(AlsavexConfigurationManager.RijndaelEncryptionKey)}\", " +
                                  $"old encryption \"{DescribeSecret(AlsavexConfigurationManager.OldRijndaelEncryptionKey)}\" " +
                                  $"and current encryption version {AlsavexConfigurationManager.RijndaelEncryptionKeyCurrentVersion}.");
        }

        /// <summary>
        /// Reports only whether a secret has a value, so the change log never contains the
        /// connection string or keys, and both null and empty give "not set".
        /// </summary>
        private static string DescribeSecret(string value)
        {
            return string.IsNullOrEmpty(value) ? "not set" : "set";
        }

        public override void OnStop()
        {
            LifecycleLogger.Info($"{RoleName} is stopping");

            // Cancel comes first: it ends the RunAsync loop, and Run's finally then sets the
            // event, so without it WaitOne would block.
            _cancellationTokenSource.Cancel();
            _runCompleteEvent.WaitOne();

            base.OnStop();

            LifecycleLogger.Info($"{RoleName} has stopped");

            // Let the logger finish it's job, before closing the process
            Thread.Sleep(TimeSpan.FromSeconds(20));
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second call does nothing, and managed members are released only when disposing is
            // true, with the resolver before the worker, the reverse of InitWorker.
            if (_isDisposed)
                return;

            if (disposing)
            {
                DependencyResolver?.Dispose();
                Worker?.Dispose();
                _cancellationTokenSource.Dispose();
                _runCompleteEvent.Dispose();
            }

            _isDisposed = true;
        }
    }
}
