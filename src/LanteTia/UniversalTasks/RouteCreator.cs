/*
 * Runs a one-time VPN route task described by RouteModel JSON in Additional. On any Windows
 * version except 5.x and 6.1 it builds an Add-VpnConnectionRoute command, single-quoting each
 * argument, and passes it to CMDUtil.Execute. On those two versions it dials the named phone book
 * entry instead. Either way the outcome text goes into a MonitoringInformationModel, and WasRunned
 * then makes later calls return null.
 */
using System.Net.NetworkInformation;
using DotRas;
using System.Text.Json;
using System.Text.RegularExpressions;
using LanteTia.Classes;
using LanteTia.Interfaces;
using LanteTia.Models;

namespace LanteTia.UniversalTasks
{
    class RouteCreator : IUniversalTask, IUseAdditional,IRunsLimited
    {
        private static RouteCreator instance;
        private static object syncRoot = new object();
        public int TimesTaken { get; set; }

        public bool Enabled { get; set; }

        public int Type { get; set; }

        public int Id { get; set; }

        public System.Timers.Timer Timer { get; set; }

        public int CompId { get; set; }

        public IMonitoringInformationSender Sender { get; set; }

        public IFileGetter FileGetter { get; set; }

        public string Additional { get; set; }
        public bool WasRunned { get; set; }

        protected RouteCreator()
        {
            Timer = new System.Timers.Timer();
            TimesTaken = 0;
            WasRunned = false;
        }

        public static RouteCreator getInstance()
        {
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null) instance = new RouteCreator();
                }
            }
            return instance;
        }

        public MonitoringInformationModel GetMonitoringModelToSend()
        {
           
            TaskResponse taskResponse = null;
            MonitoringInformationModel monitoringInformationModel=null;

            // A finished run reports nothing further.
            if (WasRunned)
            {
               return monitoringInformationModel;
            }

            // A parse error escapes here before WasRunned is set, so the task can run again.
            RouteModel routeModel = JsonSerializer.Deserialize<RouteModel>(Additional);
            
            if (VPNRoute(Environment.OSVersion.Version)) 
            {
                try
                {
                    CMDUtil.Execute($"Add-VpnConnectionRoute -ConnectionName {QuoteArgument(routeModel.VPNName)} -DestinationPrefix {QuoteArgument($"{routeModel.Destination}/{routeModel.Mask}")} -RouteMetric {QuoteArgument(routeModel.Metric)}");
                    taskResponse = new TaskResponse
                    {
                        Response = $"Route for  {routeModel.VPNName} to {routeModel.Destination}/{routeModel.Mask} was created"
                    };
                }
                catch (Exception) {

                    taskResponse = new TaskResponse
                    {
                        Response = $"Route for  {routeModel.VPNName} to {routeModel.Destination}/{routeModel.Mask} was not created"
                    };
                }   
            }
            else 
            {
                // This branch only dials the named phone book entry with its stored credentials
                // and adds no route, and its response says so when the dial succeeds.
                try
                {
                    using RasPhoneBook phoneBook = new RasPhoneBook();
                    // Open() without a path loads the default phone book, and the dialer is given
                    // its Path so it finds the entry there.
                    phoneBook.Open();
                    using var dialer = new RasDialer()
                    {
                        EntryName = routeModel.VPNName,
                        PhoneBookPath = phoneBook.Path,
                        AllowUseStoredCredentials = true,
                        AutoUpdateCredentials = RasUpdateCredential.None
                    };
                    // Dial() blocks until the connection succeeds or fails; a failure lands in the
                    // catch below.
                    dialer.Dial();

                    taskResponse = new TaskResponse
                    {
                        Response = $"VPN {routeModel.VPNName} was dialed; no route to {routeModel.Destination}/{routeModel.Mask} was added"
                    };

                }
                catch
                {

                    taskResponse = new TaskResponse
                    {
                        Response = $"Route for  {routeModel.VPNName} to {routeModel.Destination}/{routeModel.Mask} was not created"
                    };

                }
            }

         
            // Set even after a failure, so a failed route is not attempted again.
            WasRunned = true;
            monitoringInformationModel = new MonitoringInformationModel
            {
                CompId = CompId,
                Id = Id,
                MonitoringInfoJson = JsonSerializer.Serialize(taskResponse),
                Type = Type
            };

            return monitoringInformationModel;
        }

        /// <summary>
        /// Wraps a value in single quotes and doubles every straight or typographic single quote
        /// inside it, since a PowerShell single-quoted string reads a doubled quote as a literal
        /// one. Example: O'Net becomes 'O''Net', and null becomes ''.
        /// </summary>
        private static string QuoteArgument(object value)
        {
            string text = Convert.ToString(value) ?? "";
            return "'" + Regex.Replace(text, "['\u2018\u2019\u201A\u201B]", "$0$0") + "'";
        }

        /// <summary>
        /// Returns false for version 6.1 and for any major version 5, which sends those systems
        /// down the dial branch; every other version, such as 6.0, 6.2 or 10.0, returns true.
        /// </summary>
        private bool VPNRoute(Version ver) {

            if (ver.Major == 6 && ver.Minor == 1)
            {
                return false;
            }
            if (ver.Major == 5)
            {
                return false;
            }
            return true;
        }
    }
}
