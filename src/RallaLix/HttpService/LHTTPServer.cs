/*
 * Base for an HTTP server whose subclass answers each request in OnResponse. The constructor takes
 * the port and folder from ServiceSettings. Start opens the listener and runs one background
 * thread that takes requests one at a time and passes each to OnResponse. Suspend and Stop end
 * that thread by stopping the listener, and Resume starts the listener and a fresh thread again.
 * Stop also closes the listener, after which this object cannot start again.
 */
using System;
using System.Net;
using System.Threading;
using RallaLix.HttpService.Utils;
namespace RallaLix.HttpService
{
    public abstract class LHTTPServer
    {
        private ServiceSettings settings;
        private HttpListener listener;

        public LHTTPServer()
        {
            ServiceSettings.InitializeLog(RallaLix.Model.Properties.Settings.Default.SERVICE_NAME);
            settings = new ServiceSettings();
            listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://+:{0}/", settings.HTTPPort));
        }

        public string Folder
        {
            get { return settings.HTTPDir; }
        }

        public abstract void OnResponse(HttpListenerRequest rq, HttpListenerResponse rp);

        public virtual Thread Start()
        {
            return Listen();
        }

        private Thread Listen()
        {
            listener.Start();
            Thread thread = new Thread(Answer);
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        public virtual void Stop()
        {
            listener.Stop();
            listener.Close();
        }

        public virtual void Suspend()
        {
            listener.Stop();
        }

        public virtual void Resume()
        {
            Listen();
        }

        public void WriteInfoToLog(string message)
        {
            // The message goes in as an argument to "{0}", so braces inside it are not read as
            // format items.
            ServiceSettings.WriteInfoToLog(RallaLix.Model.Properties.Settings.Default.SERVICE_NAME, "{0}", message);
        }

        private void Answer()
        {
            while (listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    OnResponse(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    // Once the listener is stopped, GetContext throws; testing IsListening again
                    // keeps that expected exception out of the log and lets the loop end.
                    if (listener.IsListening)
                        WriteInfoToLog(e.Message);
                }
            }
        }
    }
}
