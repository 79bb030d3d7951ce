/*
 * Runs the HTTP server as a Windows service. Main hands one LWinService to the service control
 * manager, and OnStart creates a Server and starts it. Pause, continue, stop and shutdown all
 * forward to that same instance. httpServer is assigned only in OnStart, so the other handlers
 * depend on OnStart having run first.
 */
using System.ComponentModel;
using System.ServiceProcess;
using RallaLix.HttpService;
using RallaLix.Model.utils;
using RallaLix.Model;
namespace RallaLix.HttpService
{
    public class LWinService : System.ServiceProcess.ServiceBase
    {


        private LHTTPServer httpServer;
        private System.ComponentModel.IContainer components = null;
        public LWinService()
        {
            InitializeComponent();
        }


        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new LWinService() };
            LWinService.Run(ServicesToRun);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = RallaLix.Model.Properties.Settings.Default.SERVICE_NAME;
            this.CanPauseAndContinue = true;
            this.CanShutdown = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnContinue()
        {
            this.httpServer.Resume();
        }

        protected override void OnPause()
        {
            this.httpServer.Suspend();
        }

        protected override void OnShutdown()
        {
            // Shutdown reuses the stop path, so the HTTP server is stopped the same way in both
            // cases.
            OnStop();
        }
        protected override void OnStart(string[] args)
        {
            // Asks the service manager for 60 000 ms (1000 * 60 * 1, one minute) of extra start
            // time before the server starts; a NotImplementedException from that call is ignored.
            try { RequestAdditionalTime(1000 * 60 * 1); } catch (System.NotImplementedException) { }
            this.httpServer = new Server();
            this.httpServer.Start();
        }

        protected override void OnStop()
        {
            this.httpServer.Stop();
        }

    
    }
}
