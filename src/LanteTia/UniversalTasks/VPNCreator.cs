using DotRas;
using System.Net;
using System.Text.Json;
using Snitch.Api.CompInfo.Classes.VPNService;
using LanteTia.Interfaces;
using LanteTia.Models;

namespace LanteTia.UniversalTasks
{
    /// <summary>
    /// One-shot task that creates or updates a VPN phone book entry from the JSON in Additional.
    /// </summary>
    class VPNCreator : IUniversalTask, IUseAdditional, IRunsLimited
    {
        private static VPNCreator instance;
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

        protected VPNCreator()
        {
            Timer = new System.Timers.Timer();
            TimesTaken = 0;
            WasRunned = false;
        }

        public static VPNCreator getInstance()
        {
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null) instance =new VPNCreator();
                }
            }
            return instance;
        }

        public MonitoringInformationModel GetMonitoringModelToSend()
        {
           
            TaskResponse taskResponse = null;
            MonitoringInformationModel monitoringInformationModel=null;

            if (WasRunned)
            {
               return monitoringInformationModel;
            }

            VPNModel vPNModel = JsonSerializer.Deserialize<VPNModel>(Additional);
            // Must run before VpnStrategy is read below.
            vPNModel.SetStrategy();
 
            using RasPhoneBook rasPhoneBook = new RasPhoneBook();

            rasPhoneBook.Open();

            // Stays true only if no entry with the same name exists, and that is when a new entry
            // is created.
            bool updated = true;

            foreach (RasEntry RasConnection in rasPhoneBook.Entries)
            {
                if (RasConnection.Name == vPNModel.Name)
                {
                    updated = false;
                    RasConnection.VpnStrategy = vPNModel.VpnStrategy;
                    RasConnection.Options.RequirePap = vPNModel.RequirePap;
                    RasConnection.Options.RequireMSChap = vPNModel.RequireMSChap;
                    // CHAP and Win95 MS-CHAP both follow RequireMSChap; the model has no separate
                    // fields for them.
                    RasConnection.Options.RequireChap = vPNModel.RequireMSChap ;
                    RasConnection.Options.RequireWin95MSChap = vPNModel.RequireMSChap;
                    RasConnection.Options.RequireMSChap2 = vPNModel.RequireMSChap2;
                    RasConnection.Options.CacheCredentials = vPNModel.CacheCredentials;
                    RasConnection.Options.UsePreSharedKey = vPNModel.UsePreSharedKey;
                    RasConnection.Options.UseLogOnCredentials = vPNModel.UseLogOnCredentials;
                    RasConnection.UpdateCredentials(RasPreSharedKey.Client, vPNModel.preSharedKey);
                    RasConnection.PhoneNumber = vPNModel.IP;
                    RasConnection.EncryptionType = RasEncryptionType.Optional;
                    RasConnection.Options.RemoteDefaultGateway = vPNModel.RemoteDefaultGateway;
                    RasConnection.NetworkProtocols.IPv6 = vPNModel.IPv6;
                    // The second argument stores the credentials for all users of the entry.
                    RasConnection.UpdateCredentials(new NetworkCredential(vPNModel.UserName, vPNModel.Password), true);
                    RasConnection.Update();

                    taskResponse = new TaskResponse
                    {
                        Response = $"VPN tunnel {vPNModel.Name} was modified"
                    };
                }
            }

            if (updated)
            {
                // The entry is added to the phone book before its options are set, and Update then
                // saves those options.
                RasEntry entry = RasEntry.CreateVpnEntry(vPNModel.Name, vPNModel.IP, vPNModel.VpnStrategy, RasDevice.Create(vPNModel.Name, RasDeviceType.Vpn), false);

                rasPhoneBook.Entries.Add(entry);

                entry.Options.RequirePap = vPNModel.RequirePap;
                entry.Options.RequireMSChap = vPNModel.RequireMSChap;
                entry.PhoneNumber = vPNModel.IP;
                entry.Options.RequireWin95MSChap = vPNModel.RequireMSChap;
                entry.Options.RequireChap = vPNModel.RequireMSChap;
                entry.Options.RequireMSChap2 = vPNModel.RequireMSChap2;
                entry.Options.CacheCredentials = vPNModel.CacheCredentials;
                entry.Options.UsePreSharedKey = vPNModel.UsePreSharedKey;
                entry.Options.UseLogOnCredentials = vPNModel.UseLogOnCredentials;
                if (vPNModel.VpnStrategy == RasVpnStrategy.L2tpOnly)
                {
                    entry.EncryptionType = RasEncryptionType.Optional;
                }
                entry.EncryptionType = RasEncryptionType.Optional;
                entry.Options.RemoteDefaultGateway = vPNModel.RemoteDefaultGateway;
                entry.NetworkProtocols.IPv6 = vPNModel.IPv6;
                entry.UpdateCredentials(RasPreSharedKey.Client, vPNModel.preSharedKey);
                entry.Update();

                taskResponse = new TaskResponse
                {
                    Response = $"VPN tunnel {vPNModel.Name} was created"
                };

            }

            // An exception above leaves WasRunned false.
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
    }
}
