/*
 * Installs the HTTP service. The process installer runs it as LocalSystem, and the service
 * installer registers it to start automatically once RpcSs is running. After the install commits,
 * the handler opens the service named by SERVICE_NAME and sets its description, automatic start
 * and restart on failure.
 */
using System.ServiceProcess;
using System.Configuration.Install;
using System.ComponentModel;
using RallaLix.Model.Properties;
using RallaLix.Model.utils;
using LeafResources;

[RunInstaller(true)]
public class ProjectInstaller : Installer
{
    private IContainer components = null;
    internal ServiceProcessInstaller myServiceProcessInstaller;
    internal ServiceInstaller myWindowsServiceInstaller;
    
    

  #region Designer generated code


  public ProjectInstaller()
  {
    // This call is required by the Designer.
    InitializeComponent();

  }

  // Overridden Dispose method to clean up the component list.
  protected override void Dispose(bool disposing)
  {
    if (disposing && (components != null))
    {
        components.Dispose();
    }
    base.Dispose(disposing);
  }

    private void InitializeComponent()
    {
        this.myServiceProcessInstaller = new ServiceProcessInstaller();
        this.myWindowsServiceInstaller = new ServiceInstaller();
        //
        //myServiceProcessInstaller
        //
        this.myServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
        this.myServiceProcessInstaller.Password = null;
        this.myServiceProcessInstaller.Username = null;

        this.myWindowsServiceInstaller.DisplayName = "DorsaLor HTTP Server";
        this.myWindowsServiceInstaller.ServiceName = "DorsaLor HTTP Server";
        this.myWindowsServiceInstaller.ServicesDependedOn = new string[] { "RpcSs" };
        this.myWindowsServiceInstaller.StartType = ServiceStartMode.Automatic;
        this.myWindowsServiceInstaller.Committed += new System.Configuration.Install.InstallEventHandler(myWindowsServiceInstaller_Committed);
        //
        //ProjectInstaller
        //
        this.Installers.AddRange(new System.Configuration.Install.Installer[] { this.myServiceProcessInstaller, this.myWindowsServiceInstaller });

    }

    private void myWindowsServiceInstaller_Committed(object sender, System.Configuration.Install.InstallEventArgs e)
    {
        // The service is looked up by the configured SERVICE_NAME, not by the installer's
        // ServiceName, and the manager is disposed as soon as the three settings are applied.
        using (ServiceControlManager scMgr = new ServiceControlManager(Settings.Default.SERVICE_NAME))
        {
            scMgr.SetDescription(Resources.SERVICE_DESCRIPTION);
            scMgr.ChangeStartType(ServiceStartMode.Automatic);
            scMgr.SetRestartOnFailure();
        }
    }

    #endregion

}
