/*
 * Covers Retry.Execute, cancellation during AwaitAndSendHeartbeats, the range and length checks of
 * Validator.Argument, and change detection in AlsavexConfigurationManager. The last test swaps the
 * manager's static Strategy and puts the previous one back, since that static setting is seen by
 * other tests in the process.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Alsavex.Core.Configuration;
using Alsavex.Core.Extensions;
using Alsavex.Core.Processing;
using Alsavex.Core.Validation;
using Xunit;

namespace Alsavex.Tests.Core
{
    public class ProcessingTests
    {
        [Fact]
        public void TransientFailuresAreRetriedUpToTheLimit()
        {
            var calls = 0;
            // Calls 1 and 2 throw TimeoutException, which the filter allows, and call 3 returns 3.
            Assert.Equal(3, Retry.Execute(() => ++calls < 3 ? throw new TimeoutException() : calls, e => e is TimeoutException, 3, 1));

            calls = 0;
            // A null filter still retries TimeoutException here. A limit of 2 means three calls in
            // all, the first plus two retries, after which the exception is thrown.
            Assert.Throws<TimeoutException>(() => Retry.Execute<int>(() => { calls++; throw new TimeoutException(); }, null, 2, 1));
            Assert.Equal(3, calls);
        }

        [Fact]
        public void ANonTransientFailureIsThrownAtOnce()
        {
            var calls = 0;
            // The filter rejects InvalidOperationException, so it escapes after one call.
            Assert.Throws<InvalidOperationException>(() => Retry.Execute(() => { calls++; throw new InvalidOperationException(); }, e => e is TimeoutException, 3, 1));
            Assert.Equal(1, calls);
        }

        [Fact]
        public async Task WaitingWithHeartbeatsCallsTheCancellationCallbackWhenCancelled()
        {
            var cancellation = new CancellationTokenSource(200);
            var called = false;
            // The heartbeat does nothing. Cancellation comes after 200 ms, long before the
            // 5-second heartbeat interval, and it must both end the wait and call the callback.
            var token = new ProcessingToken(wait => Task.FromResult(0), cancellation.Token);

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
                new TaskCompletionSource<int>().Task.AwaitAndSendHeartbeats(token, TimeSpan.FromSeconds(5), () => called = true));
            Assert.True(called);
        }

        [Fact]
        public void ValuesAndCollectionsOutsideEitherBoundAreRefused()
        {
            Assert.Throws<ValidatorArgumentOutOfRangeException>(() => Validator.Argument.ValidateRange<byte>(200, "value", max: 100));
            Assert.Throws<ValidatorArgumentOutOfRangeException>(() => Validator.Argument.ValidateRange<short>(1, "value", min: 5));
            // A collection that is too long gives ValidatorArgumentException, unlike the
            // out-of-range values above. A length equal to max passes, so max is inclusive.
            Assert.Throws<ValidatorArgumentException>(() => Validator.Argument.ValidateLength(new int[5], "list", min: 1, max: 3));
            Validator.Argument.ValidateLength(new int[3], "list", min: 1, max: 3);
        }

        [Fact]
        public void AConfigurationChangeIsReportedOnce()
        {
            var strategy = new Strategy();
            var previous = AlsavexConfigurationManager.Strategy;
            AlsavexConfigurationManager.Strategy = strategy;

            // The first read after swapping the strategy is discarded to set a baseline; only the
            // reads after it are checked.
            _ = AlsavexConfigurationManager.ConfigurationChanged;
            var unchanged = AlsavexConfigurationManager.ConfigurationChanged;
            strategy.Key = "new key";
            var changed = AlsavexConfigurationManager.ConfigurationChanged;
            var afterwards = AlsavexConfigurationManager.ConfigurationChanged;
            // The strategy is restored before the asserts, so a failing assert cannot leave the
            // test strategy in place.
            AlsavexConfigurationManager.Strategy = previous;

            Assert.Equal(new[] { false, true, false }, new[] { unchanged, changed, afterwards });
        }

        private class Strategy : IConfigurationStrategy
        {
            public string Key = "key";
            public string GetAzureStorageConnection() => "UseDevelopmentStorage=true";
            public string GetRijndaelEncryptionKey() => Key;
            public string GetOldRijndaelEncryptionKey() => "";
            public int GetRijndaelEncryptionKeyCurrentVersion() => 1;
            public string GetWorkingStorage() => "/tmp";
            public string GetDeploymentEnvironmentName() => "test";
            public string GetCertificateThumbprint() => "";
        }
    }
}
