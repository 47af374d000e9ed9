/*
 * Tests the one-shot countdown of DuFunction and a TestConnection probe of CommonFunction against
 * a local listener. Both wait on real timers and sockets, so parallel test runs are turned off for
 * the whole assembly.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ControllerLib.Business.Function;
using Xunit;

// Timer and socket tests wait on the thread pool: running them beside each other starves it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class FunctionTests
    {
        [Fact]
        public void DuFunctionElapsesOncePerStartAndNotAfterStop()
        {
            var countdown = new DuFunction(200);
            var elapsed = new SemaphoreSlim(0);
            countdown.TimeElapsedComplete += () => elapsed.Release();
            for (int i = 0; i < 2; i++)
            {
                // Each Start must give exactly one TimeElapsedComplete within 5 s and none in the
                // next 0.5 s; the loop shows Start can be repeated.
                countdown.Start();
                Assert.True(elapsed.Wait(5000));
                Assert.False(elapsed.Wait(500));
            }
            // Stop right after Start must cancel the pending elapse.
            countdown.Start();
            countdown.Stop();
            Assert.False(elapsed.Wait(500));
        }

        [Fact]
        public void TestConnectionTellsAnOpenPortFromAClosedOne()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the system pick a free port, which is read back here.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                Assert.True(CommonFunction.TestConnection("127.0.0.1", port, 2000));
            }
            finally
            {
                listener.Stop();
            }
            // Once the listener has stopped, the same port refuses the connection, so the probe
            // must return false.
            Assert.False(CommonFunction.TestConnection("127.0.0.1", port, 500));
        }
    }
}
