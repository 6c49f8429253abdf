/*
 * Registers the executable as an automatic-start service named RalveLixServer that runs under
 * LocalSystem. RunInstaller(true) lets ManagedInstallerClass.InstallHelper, which Main calls for
 * --install and --uninstall, find this installer.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace RalveLix.Server
{ 
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
       
        private ServiceProcessInstaller process;
        private ServiceInstaller service;

        public ProjectInstaller()
        {
            process = new ServiceProcessInstaller();
            process.Account = ServiceAccount.LocalSystem;
            service = new ServiceInstaller();
            service.ServiceName = "RalveLixServer";
            service.DisplayName = "RalveLixServer";
            service.Description = "Get inspection JobResults and more";
            service.StartType = ServiceStartMode.Automatic;
            Installers.Add(service);
            Installers.Add(process);
        }

    }
}
