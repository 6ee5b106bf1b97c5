/*
 * Hands long-running work a cancellation token and a heartbeat callback. Each heartbeat request
 * first passes through SendHeartbeatStrategy, which decides whether the alive function is called
 * and with what wait time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Alsavex.Core.Errors;
using Alsavex.Core.Extensions;
using Alsavex.Core.Validation;

namespace Alsavex.Core.Processing
{
    public class ProcessingToken
    {
        /// <summary>
        /// Receives the wait time chosen by the strategy, which may be null.
        /// </summary>
        private readonly Func<TimeSpan?, Task> _aliveFunc;

        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// By default, the strategy sends a heartbeat, no matter the remark.
        /// </summary>
        public Func<TimeSpan?, SendHeartbeatStrategyResult> SendHeartbeatStrategy { get; set; } =
            waitTillNextHeartbeat => new SendHeartbeatStrategyResult {SendHeartbeat = true, WaitTillNextHeartbeat = waitTillNextHeartbeat};

        /// <summary>
        /// The callback is required; Validator.Argument throws ValidatorArgumentNullException when
        /// it is null.
        /// </summary>
        public ProcessingToken(Func<TimeSpan?, Task> aliveFunc, CancellationToken cancellationToken)
        {
            Validator.Argument.ValidateIsNotNull(aliveFunc, nameof(aliveFunc), null, ErrorCodes.InternalError);
            _aliveFunc = aliveFunc;

            CancellationToken = cancellationToken;
        }

        public async Task SendHeartbeatAsync(TimeSpan? waitTillNextHeartbeat = null)
        {
            // A null strategy yields a null result, so no heartbeat is sent, and a strategy can
            // replace the requested wait time before it reaches the alive function.
            var strategyResult = SendHeartbeatStrategy?.Invoke(waitTillNextHeartbeat);
            if (strategyResult?.SendHeartbeat == true)
                await _aliveFunc(strategyResult.Value.WaitTillNextHeartbeat);
        }

        public void SendHeartbeat(TimeSpan? waitTillNextHeartbeat = null)
        {
            // Synchronous form that hands the async call to the Await extension.
            SendHeartbeatAsync(waitTillNextHeartbeat).Await();
        }

        public void ThrowIfCancellationRequested()
        {
            CancellationToken.ThrowIfCancellationRequested();
        }

        public struct SendHeartbeatStrategyResult
        {
            public bool SendHeartbeat { get; set; }
            public TimeSpan? WaitTillNextHeartbeat { get; set; }

            public SendHeartbeatStrategyResult(bool sendHeartbeat, TimeSpan? waitTillNextHeartbeat)
            {
                SendHeartbeat = sendHeartbeat;
                WaitTillNextHeartbeat = waitTillNextHeartbeat;
            }
        }

        /// <summary>
        /// Each access builds a new token whose alive function completes at once and whose
        /// CancellationToken.None never signals, so ThrowIfCancellationRequested never throws for
        /// it.
        /// </summary>
        public static ProcessingToken None => new ProcessingToken(nextHeartbeat => Task.FromResult(0), CancellationToken.None);
    }
}
