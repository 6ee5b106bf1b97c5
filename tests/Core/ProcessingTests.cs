using System;
using Alsavex.Core.Configuration;
using Alsavex.Core.Processing;
using Xunit;

namespace Alsavex.Tests.Core
{
    public class ProcessingTests
    {
        [Fact]
        public void TransientFailuresAreRetriedUpToTheLimit()
        {
            var calls = 0;
            Assert.Equal(3, Retry.Execute(() => ++calls < 3 ? throw new TimeoutException() : calls, e => e is TimeoutException, 3, 1));

            calls = 0;
            Assert.Throws<TimeoutException>(() => Retry.Execute<int>(() => { calls++; throw new TimeoutException(); }, null, 2, 1));
            Assert.Equal(3, calls);
        }

        [Fact]
        public void ANonTransientFailureIsThrownAtOnce()
        {
            var calls = 0;
            Assert.Throws<InvalidOperationException>(() => Retry.Execute(() => { calls++; throw new InvalidOperationException(); }, e => e is TimeoutException, 3, 1));
            Assert.Equal(1, calls);
        }

        [Fact]
        public void AConfigurationChangeIsReportedOnce()
        {
            var strategy = new Strategy();
            var previous = AlsavexConfigurationManager.Strategy;
            AlsavexConfigurationManager.Strategy = strategy;

            _ = AlsavexConfigurationManager.ConfigurationChanged;
            var unchanged = AlsavexConfigurationManager.ConfigurationChanged;
            strategy.Key = "new key";
            var changed = AlsavexConfigurationManager.ConfigurationChanged;
            var afterwards = AlsavexConfigurationManager.ConfigurationChanged;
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
