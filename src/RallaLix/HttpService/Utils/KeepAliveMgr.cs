/*
 * Keeps the server's sessions as a map from session ID to expiry time in ticks, with every access
 * under one lock. InitSession creates entries, and UpdateSession both checks and extends them; an
 * expired entry is removed as soon as it is looked at. While the timer runs, all sessions are
 * checked every ten minutes: if none is alive the owner is logged out, otherwise its client is
 * started. The owner is cast to IKeepAlive on each check, so it has to implement that interface.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Timers;
using System.Security.Cryptography;
using RallaLix.Model.utils;
using RallaLix.HttpService.Properties;


namespace RallaLix.HttpService.Utils
{
    public interface IKeepAlive
    {
           

        bool StartClient();

        void StopClient();

        void LogoutClient();

    }



    public class KeepAliveMgr
    {
        private const int sessionIdLen = 24;
        private Timer timer;
        private object owner = null;
        private Dictionary<string, long> sessions = new Dictionary<string, long>();
        private object syncObject = new object();
        public KeepAliveMgr(object Owner)
        {
            owner = Owner;
            timer = new Timer();
            timer.Interval = 600000;//10 min
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
        }

        ~KeepAliveMgr()
        {
            timer.Close();
        }
        public void Start()
        {
            // The timer runs only when USE_KEEP_ALIVE is set; stopping it first restarts the
            // ten-minute count.
            if (Settings.Default.USE_KEEP_ALIVE)
            {
                timer.Stop();
                timer.Start();
            }
        }

        public void Stop()
        {
            timer.Stop();
        }

        public string CreateSessionID()
        {            
            byte[] sessionid = new byte[sessionIdLen];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                rng.GetBytes(sessionid);
            return StringUtils.FromByteArrayToX2(sessionid);
            
        }

        public void InitSession(string session, long timestamp)
        {
            lock (syncObject)
            {
                sessions[session] = timestamp;
            }
 
        }

        public void RemoveSession(string session)
        {
            lock (syncObject)
            {
                if (sessions.ContainsKey(session))
                {
                    sessions.Remove(session);
                }
            }
            
        }

        public bool UpdateSession(string session, long timestamp)
        {
            lock (syncObject)
            {
                if (!sessions.ContainsKey(session))
                    return false;
                return ValidateSession(session, timestamp);
            }
           
        }

        /// <summary>
        /// Enumerates a copy because ValidateSession may remove entries, and a Dictionary cannot
        /// change during foreach; a live session's expiry is passed back unchanged. With no
        /// sessions the result is false and LogoutClient is called, outside the lock.
        /// </summary>
        public bool ValidateSessions()
        {
            bool isAlive = false;
            lock (syncObject)
            {
                Dictionary<string, long> sessionsCopy = new Dictionary<string, long>(sessions);
                foreach (KeyValuePair<string, long> item in sessionsCopy)
                    if (ValidateSession(item.Key, item.Value))
                        isAlive = true;
            }
            if (!isAlive)
                ((IKeepAlive)owner).LogoutClient();
            return isAlive;
        }

        public void CleanupSessions()
        {
            lock (syncObject)
            {
                sessions.Clear();
            }
        }

        // Callers hold syncObject.
        private bool ValidateSession(string session, long timestamp)
        {
            // Example: with a stored expiry of 11:00, a check at 10:30 carrying 11:30 stores 11:30
            // and returns true, while a check at 11:05 removes the entry instead.
            long lastTimestamp = sessions[session];
            DateTime timeValue = new DateTime(lastTimestamp);
            if (timeValue < DateTime.Now)
            {
                sessions.Remove(session);
                return false;
            }
            sessions[session] = timestamp;
            return true;
               
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (ValidateSessions())
                ((IKeepAlive)owner).StartClient();
        }



    }
}
