/*
 * Entry point that either runs the Windows service or performs an interactive command-line action.
 * When not interactive, it configures log4net and hands the service to the service control
 * manager. Interactively, the first argument selects install (plus a log path rewrite), uninstall,
 * a console run, or storing account credentials. Unknown or missing arguments do nothing.
 */
using System;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Reflection;
using System.ComponentModel;
using log4net;
using System.Xml;
using System.IO;

namespace GartaRix.IM
{
    static class ServiceMain
    {
        static void Main(string[] args)
        {

            if (Environment.UserInteractive)
            {

                if (args.Length > 0)
                {
                    // Case-insensitive; "/i" and "/install" are equivalent, as are the other short
                    // and long pairs.
                    switch (args[0].ToLowerInvariant())
                    {
                        case "/i":
                        case "/install":
                            InstallService();
                            // Runs even when installation failed, because InstallService's return
                            // value is ignored.
                            UpdateLogger();
                            break;

                        case "/u":
                        case "/uninstall":
                            UninstallService();
                            break;

                        case "/c":
                        case "/console":

                            // Load log4net configuration
                            log4net.Config.XmlConfigurator.Configure();

                            IntegrationService service = new IntegrationService();
                            service.OnStartConsole(args);
                            // The service runs until Enter is pressed and is then stopped in the
                            // same process.
                            Console.ReadLine();
                            service.Stop();
                            break;

                        case "/account":
                        case "/setaccount":
                            // Needs both the user and the password after the command; with fewer
                            // arguments only the usage line is printed.
                            if (args.Length < 3)
                            {
                                Console.WriteLine("Usage: /setaccount <user> <password>");
                                break;
                            }
                            Configuration.SetAccount(args[1], args[2]);
                            break;

                    }

                    return;
                }

            }
            else
            {

                // Load log4net configuration
                log4net.Config.XmlConfigurator.Configure();

                // run as windows service:
                ServiceBase.Run(new IntegrationService());

            }
        }


        /// <summary>
        /// Points the log4net appender named FileAppender at Logs\integration-module.log beside the
        /// executable. Example: for dir\Service.exe it edits dir\Service.exe.config and sets the
        /// file value to dir\Logs\integration-module.log. Only the first such appender is changed.
        /// An appender with no file element leaves the config untouched, and any error is printed
        /// rather than thrown.
        /// </summary>
        static private void UpdateLogger()
        {

            try
            {

                string configFileName = Assembly.GetExecutingAssembly().Location + ".config";

                // open log4net settings:
                XmlDocument doc = new XmlDocument();
                doc.Load(configFileName);

                foreach (XmlElement element in doc.DocumentElement.SelectNodes("log4net/appender"))
                {
                    if (element.Attributes["name"].Value == "FileAppender")
                    {
                        // find file node:
                        XmlNode node = element.SelectSingleNode("file");
                        if (node == null)
                        {
                            break;
                        }
                        string logFile = Path.Combine(Path.GetDirectoryName(configFileName), @"Logs\integration-module.log");
                        node.Attributes["value"].Value = logFile;

                        doc.Save(configFileName);

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }


        /// <summary>
        /// Returns 0 on success, or the Win32 error code when installation failed with one as its
        /// inner exception. Otherwise it prints the exception and returns -1.
        /// </summary>
        static private int InstallService()
        {

            IntegrationService integrationService = new IntegrationService();
            try
            {
                // statically get and pass string[] of parameters 
                ManagedInstallerClass.InstallHelper(new string[] { Assembly.GetExecutingAssembly().Location });
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null && ex.InnerException.GetType() == typeof(Win32Exception))
                {
                    return ((Win32Exception)ex.InnerException).ErrorCode;
                }
                Console.WriteLine(ex.ToString());
                return -1;
            }

            return 0;
        }


        static private int UninstallService()
        {
            IntegrationService integrationService = new IntegrationService();
            try
            {
                // The "/u" switch makes the same installer helper uninstall the service.
                ManagedInstallerClass.InstallHelper(new string[] { "/u", Assembly.GetExecutingAssembly().Location });
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null && ex.InnerException.GetType() == typeof(Win32Exception))
                {
                    return ((Win32Exception)ex.InnerException).ErrorCode;
                }
                Console.WriteLine(ex.ToString());
                return -1;
            }
            return 0;
        }


    }
}
