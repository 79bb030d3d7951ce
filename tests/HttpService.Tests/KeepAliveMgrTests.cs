/*
 * Tests KeepAliveMgr, with this class serving as its IKeepAlive and counting how often it is asked
 * to log the client out.
 */
using System;
using RallaLix.HttpService.Utils;
using Xunit;

namespace HttpService.Tests
{
    public class KeepAliveMgrTests : IKeepAlive
    {
        private int logouts = 0;

        bool IKeepAlive.StartClient() { return true; }
        void IKeepAlive.StopClient() { }
        void IKeepAlive.LogoutClient() { logouts++; }

        [Fact]
        public void ExpiredSessionIsDroppedAndLogsTheClientOut()
        {
            KeepAliveMgr mgr = new KeepAliveMgr(this);
            string live = mgr.CreateSessionID();
            string expired = mgr.CreateSessionID();
            // The session times are in ticks: one an hour ahead, the other a second in the past.
            mgr.InitSession(live, DateTime.Now.AddHours(1).Ticks);
            mgr.InitSession(expired, DateTime.Now.AddSeconds(-1).Ticks);
            Assert.False(mgr.UpdateSession(expired, DateTime.Now.AddHours(1).Ticks));
            Assert.False(mgr.UpdateSession(expired, DateTime.Now.AddHours(1).Ticks));
            // While a live session remains, validation is expected to succeed with no logout; once
            // none remains, the client is logged out exactly once.
            Assert.True(mgr.ValidateSessions());
            Assert.Equal(0, logouts);
            mgr.RemoveSession(live);
            Assert.False(mgr.ValidateSessions());
            Assert.Equal(1, logouts);
        }

        [Fact]
        public void SessionClosedWhileARequestRenewsItGivesNoErrorAndStaysClosed()
        {
            KeepAliveMgr mgr = new KeepAliveMgr(this);
            long later = DateTime.Now.AddHours(1).Ticks;
            // One thread opens and closes session s a million times while this thread keeps
            // renewing it. The test passes only if no renewal throws and, at the end, renewing the
            // closed session still fails.
            System.Threading.Thread closer = new System.Threading.Thread(() =>
            {
                for (int i = 0; i < 1000000; i++)
                {
                    mgr.InitSession("s", later);
                    mgr.RemoveSession("s");
                }
            });
            closer.Start();
            while (closer.IsAlive)
                mgr.UpdateSession("s", later);
            Assert.False(mgr.UpdateSession("s", later));
        }
    }
}
