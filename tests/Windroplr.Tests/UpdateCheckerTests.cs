/*
 * Tests UpdateChecker against the stub's version.php, which answers ServiceFixture.LATEST. xUnit
 * makes a new instance for each test, so the event and the offered version always start unset.
 */
using System.Threading;
using Windroplr.Properties;
using Xunit;

namespace Windroplr.Tests
{
    [Collection("service")]
    public class UpdateCheckerTests : IApplicationUpdateEventListener
    {
        private readonly ServiceFixture service;
        private readonly ManualResetEventSlim called = new ManualResetEventSlim();
        private string offered;

        public UpdateCheckerTests(ServiceFixture service)
        {
            this.service = service;
        }

        void IApplicationUpdateEventListener.UpdateAvailable(string version)
        {
            offered = version;
            called.Set();
        }

        [Fact]
        public void NewerVersionIsOfferedComparedAsNumbers()
        {
            // 1.9 is below 1.10 when compared as numbers, because 9 < 10, so an offer must arrive.
            new UpdateChecker("1.9", this).CheckForUpdates();

            Assert.True(called.Wait(10000));
            Assert.Equal(ServiceFixture.LATEST, offered);
        }

        [Fact]
        public void SameVersionIsNotOffered()
        {
            new UpdateChecker(ServiceFixture.LATEST, this).CheckForUpdates();

            // If no callback arrives within 2 seconds, the test counts it as none.
            Assert.False(called.Wait(2000));
        }

        [Fact]
        public void UnreachableServiceCallsNothing()
        {
            try
            {
                // Nothing listens on a port just freed. The finally block restores the shared
                // setting for the other tests.
                Settings.Default.ApiUrl = "http://127.0.0.1:" + ServiceFixture.FreePort() + "/";
                new UpdateChecker("0.1", this).CheckForUpdates();

                Assert.False(called.Wait(2000));
            }
            finally
            {
                Settings.Default.ApiUrl = service.Server.Url;
            }
        }
    }
}
