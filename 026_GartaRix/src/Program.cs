using System;
using System.ServiceProcess;

namespace GartaRix
{
    static class Program
    {
        /// <summary>
        /// Runs the fax connector as a service. /console runs it in the foreground until Enter;
        /// /restart stops the installed service and starts it again (the service asks for this
        /// itself), and with /force also starts it when it was not running.
        /// </summary>
        static void Main(string[] args)
        {
            string command = args.Length > 0 ? args[0].ToLowerInvariant() : null;

            if (command == "/console")
            {
                FaxConnectorService service = new FaxConnectorService();
                service.OnStartConsole(args);
                Console.ReadLine();
                service.Stop();
            }
            else if (command == "/restart")
            {
                bool force = Array.IndexOf(args, "/force") > 0;
                using (ServiceController controller = new ServiceController(new FaxConnectorService().ServiceName))
                {
                    if (controller.Status != ServiceControllerStatus.Stopped)
                    {
                        controller.Stop();
                        controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(2));
                    }
                    else if (!force)
                    {
                        return;
                    }
                    controller.Start();
                }
            }
            else
            {
                ServiceBase.Run(new FaxConnectorService());
            }
        }
    }
}
