/*
 * Works out the web folder and ports once, in the constructor. After Configuration and the
 * database connection are initialised, the folder is InstallDir combined with HTTP_DIR. Ports are
 * read only when that folder exists: the HTTP port from HTTP_PORT, moved to a vacant one, and the
 * HTTPS port from HTTPS_PORT unless the registry manager holds a value. Any exception is logged
 * and leaves the remaining fields at their defaults, and the static helpers write to the Windows
 * event log while swallowing their own failures.
 */
using System;
using System.IO;
using System.Diagnostics;
using RallaLix.Model.utils;
using RallaLix.HttpService.Properties;
using RallaLix.Model;
using LeafResources;
namespace RallaLix.HttpService.Utils
{

    public class ServiceSettings
    {
        /// <summary>
        /// Starts true, so writes are attempted even without InitializeLog; only a failure there
        /// turns every later write into a no-op for the process.
        /// </summary>
        private static bool eventLogInitted = true; 
        private string httpDir = @"C:\www";
        private int httpsPort = 8190;
        private int httpPort = 8081;
        public ServiceSettings()
        {
            try
            {
                RallaLix.Model.utils.Configuration.Initialize(true);
                RallaLix.Model.utils.DBConnection.Initialize(Path.Combine(RallaLix.Model.utils.Configuration.Instance.ApplicationData, Model.Properties.Settings.Default.PERSISTENT_STORAGE_NAME));               
                httpDir = Path.Combine(RallaLix.Model.utils.Configuration.Instance.InstallDir, Settings.Default.HTTP_DIR);
                if (Directory.Exists(httpDir))
                {
                    // A configured value of -1 or lower keeps the default 8081 as the starting
                    // port.
                    if (Settings.Default.HTTP_PORT > -1)
                        httpPort = Settings.Default.HTTP_PORT;
                    // The starting port and ATTEMPT_COUNT, 10 by default, go to
                    // Win32API.GetNextVacantPort, whose result becomes the HTTP port.
                    httpPort = Win32API.GetNextVacantPort(httpPort, Settings.Default.ATTEMPT_COUNT);
                    if (Settings.Default.HTTPS_PORT > -1)
                        httpsPort = Settings.Default.HTTPS_PORT;

                    // A registry value, when not null, overrides the setting; a non-numeric value
                    // makes Convert.ToInt32 throw, and the catch below logs it while httpsPort
                    // keeps its earlier value.
                    httpsPort = Convert.ToInt32(LeafRegistryManager.Instance.HTTPSPort ?? httpsPort.ToString());
                }
                else
                    WriteInfoToLog(Model.Properties.Settings.Default.SERVICE_NAME, string.Format("Directory {0} doesn't exist.", httpDir));
            }
            catch (Exception e)
            { WriteInfoToLog(Model.Properties.Settings.Default.SERVICE_NAME, "{0}", e.Message); }
        }


        public int HTTPPort
        {
            get { return httpPort; }  
        }

        public int HTTPSPort
        {
            get { return httpsPort; }
        }
            
        public string HTTPDir
        {
            get { return httpDir; }
        }

        public static void InitializeLog(string source)
        {
            try
            {
                // An existing source is deleted and recreated on every call; any failure disables
                // the write methods for the rest of the process.
                if (!EventLog.SourceExists(source))
                    EventLog.CreateEventSource(source, "Application");
                else
                {
                    EventLog.DeleteEventSource(source);
                    EventLog.CreateEventSource(source, "Application");
                }
            }
            catch
            { eventLogInitted = false; }

        }

        /// <summary>
        /// Formats the message with string.Format, so a format string containing stray braces
        /// throws, and that exception is swallowed like any failure of the write.
        /// </summary>
        public static void WriteInfoToLog(string source, string format, params string[] args)
        {
            try
            {
                if (eventLogInitted)
                    EventLog.WriteEntry(source, string.Format(format, args), EventLogEntryType.Information);
            }
            catch
            { }
        }

        public static void WriteErrorToLog(string source, string format, params string[] args)
        {
            try
            {
                if (eventLogInitted)
                    EventLog.WriteEntry(source, string.Format(format, args), EventLogEntryType.Error);
            }
            catch
            { }
        }

        public static void WriteLog(string source, EventLogEntryType logType, string format, params string[] args)
        {
            try
            {
                if (eventLogInitted)
                    EventLog.WriteEntry(source, string.Format(format, args), logType);
            }
            catch
            { }
        }



    }

   
}
