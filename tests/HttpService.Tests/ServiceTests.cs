/*
 * Tests the service lifecycle by subclassing LWinService and calling its start, pause, continue
 * and stop hooks directly, sending an HTTP request after each to check the server answers only
 * while running.
 */
using System.Net;
using RallaLix.HttpService;
using RallaLix.HttpService.Utils;
using Xunit;

namespace HttpService.Tests
{
    public class ServiceTests : LWinService
    {
        private bool Answers(int port)
        {
            try
            {
                string setCookie;
                return ServerTests.Get(port, "getinfo.js", null, out setCookie).Contains("code: 200");
            }
            catch (WebException)
            {
                // A failed or refused request counts as not answering.
                return false;
            }
        }

        [Fact]
        public void StartsPausesContinuesAndStops()
        {
            // Only the port is kept; the helper server is stopped, so later replies must come from
            // the service's own listener.
            ServerTests.StartServer(out int port).Stop();
            Assert.True(CanPauseAndContinue && CanShutdown);
            OnStart(new string[0]);
            Assert.True(Answers(port));
            OnPause();
            Assert.False(Answers(port));
            OnContinue();
            Assert.True(Answers(port));
            OnStop();
            Assert.False(Answers(port));
        }
    }
}
