/*
 * Describes the service to the .NET installer tools. RunInstaller(true) lets ManagedInstallerClass
 * find this class, which registers a service named gartaRix.IM that runs under LocalSystem and
 * starts automatically.
 */
using System.ServiceProcess;
using System.Configuration.Install;
using System.ComponentModel;

namespace GartaRix.IM {
    [RunInstaller(true)]
    public class IntegrationServiceInstaller : Installer
    {

        private ServiceInstaller serviceInstaller;
        private ServiceProcessInstaller serviceProcessInstaller;

        public IntegrationServiceInstaller()
        {
            serviceInstaller = new ServiceInstaller();
            serviceProcessInstaller = new ServiceProcessInstaller();

            serviceInstaller.ServiceName = "gartaRix.IM";
            serviceInstaller.DisplayName = "gartaRix Integration Module";
            serviceInstaller.Description = "The gartaRix Integration Module provides fax delivery services for legacy systems using a file control interface.";
            // Automatic start means the service manager launches it at boot without a manual
            // start.
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            serviceProcessInstaller.Account = ServiceAccount.LocalSystem;

            this.Installers.Add(serviceProcessInstaller);
            this.Installers.Add(serviceInstaller);
        }

    }
}
