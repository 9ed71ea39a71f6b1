/*
 * Console program that turns on trace-level console logging, points a client at a REST service
 * with an API key, tries one account fetch and prints the result as JSON. It then attaches
 * FaxEvents handlers to the client's status and receive events, starts the push listener, and
 * prints each event's payload as JSON as it arrives. Settings come from the static fields of
 * Variables.
 */
using Microsoft.Extensions.Logging;
using System;
using GartaRix.Client;
using System.IO;
using Newtonsoft.Json;
using System.Threading;

namespace NewClientTest
{
    class Program
    {
        /// <summary>
        /// Copied from Variables once, when Program's static fields are initialized, so a later
        /// change to Variables.ServiceAPIKey is not seen here.
        /// </summary>
        public static string svcApiKey = Variables.ServiceAPIKey;
        public static string inboxfolder = Variables.InboxFolder ;
        static void Main(string[] args)
        {
            //config api test
            ILoggerFactory loggerFactory = LoggerFactory.Create(builder =>
            {
                builder.AddConsole(options =>
                {
                });
                builder.SetMinimumLevel(LogLevel.Trace);
            });

            // The logger category is the client type's name, and at Trace level every message the
            // client logs reaches the console.
            ILogger logger = loggerFactory.CreateLogger<GartaRixClient>();

            Console.WriteLine("GartaRix Push Listener - Ctrl+C to quit");
            Console.WriteLine("Inbox Folder: " + inboxfolder);
            Console.WriteLine();

            //create client
            var client = new GartaRixClient();
            client.ServiceAddress = "https://connect.gartarix.net/rest/3.0/api";
            client.SetCredentials(svcApiKey);
            client.Logger = logger;

            Console.WriteLine("Trying to fetch account...");
            // Failure, whether a null result or an exception, is only printed. Setup goes on to
            // open the push channel either way.
            try
            {
                var acct = client.GetFaxAccount();
                if (acct == null )
                {
                    Console.WriteLine("Failed to get account. Check credentials or connection.");
                }
                else
                {
                    Console.WriteLine("Got account:" + JsonConvert.SerializeObject(acct) + "\n");
                }
            }
            catch
            {
                Console.WriteLine("Failed to get account. Check credentials or connection.");
            }

            var rx = new FaxEvents();
            try
            {
                // The handlers are attached before StartPushListener runs, so they are in place
                // when the channel opens.
                client.FaxStatusEvent += rx.OnFaxStatusEvent;
                client.FaxReceiveEvent += rx.OnFaxReceiveEvent;

                //open push channel for both directions
                client.StartPushListener(false, null);
                Console.WriteLine("Push channel opened for send and receive");
            }
            catch
            {
                throw;   
            }

            // Keeps Main from returning, so the process stays alive to receive events until it is
            // stopped. The sleep keeps the loop from spinning the CPU.
            while (true)
            {
                Thread.Sleep(8 * 1000);
            }
        }
    }

    class FaxEvents
    {
        /// <summary>
        /// Prints the inbound payload from e.Receive as JSON.
        /// </summary>
        public void OnFaxReceiveEvent(object sender, FaxReceiveEventArgs e)
        {
            // The cast gives null if the sender is not an GartaRixClient.
            var client = sender as GartaRixClient;
            var rx = e.Receive;
            Console.WriteLine("PUSH INBOUND: " + JsonConvert.SerializeObject(rx) + "\n");
        }

        /// <summary>
        /// Prints the outbound status from e.Status as JSON.
        /// </summary>
        public void OnFaxStatusEvent(object sender, FaxStatusEventArgs e)
        {
            Console.WriteLine("PUSH OUTBOUND: " + JsonConvert.SerializeObject(e.Status) + "\n");
        }
    }


    public class Variables
    {
        public Variables()
        {
        }

        /// <summary>
        /// Read once, when the type initializes.
        /// </summary>
        public static string Hostname = System.Environment.MachineName;
        //caller credentials for auth
        //these could also be read from appsettings/environment etc.
        public static string ServiceUser = "";
        public static string ServicePass = "";
        //for hosted REST API, make sure this is your current key,
        //contact GartaRix support if you need to change your API key
        public static string ServiceAPIKey = "YOURAPIKEYHERE";

        //temporary inbox folder
        public static string InboxFolder = @"/tmp";
    }
}
