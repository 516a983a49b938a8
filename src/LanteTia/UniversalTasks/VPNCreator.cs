/*
 * Creates or updates a Windows VPN phone book entry once, from VPNModel JSON in Additional. It
 * opens the default phone book and looks for an entry with the same name. A matching entry has its
 * settings and credentials rewritten and saved; otherwise a new entry is built, added and saved.
 * The result text is serialized into a MonitoringInformationModel, and after a completed run
 * WasRunned makes later calls return null. Instances come from the lock-guarded getInstance.
 */
using DotRas;
using System.Net;
using System.Text.Json;
using Snitch.Api.CompInfo.Classes.VPNService;
using LanteTia.Interfaces;
using LanteTia.Models;

namespace LanteTia.UniversalTasks
{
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

            // A completed run reports nothing more.
            if (WasRunned)
            {
               return monitoringInformationModel;
            }

            VPNModel vpnModel = JsonSerializer.Deserialize<VPNModel>(Additional);
            // Must run before VpnStrategy is read, which both the update and the create paths do
            // below.
            vpnModel.SetStrategy();
 
            using RasPhoneBook rasPhoneBook = new RasPhoneBook();

            rasPhoneBook.Open();

            // Stays true only if no entry name equals the model's name; the comparison is ordinal
            // and case-sensitive.
            bool notFound = true;

            // Every entry whose name matches is rewritten, and each one overwrites taskResponse.
            foreach (RasEntry RasConnection in rasPhoneBook.Entries)
            {
                if (RasConnection.Name == vpnModel.Name)
                {
                    notFound = false;
                    RasConnection.VpnStrategy = vpnModel.VpnStrategy;
                    RasConnection.Options.RequirePap = vpnModel.RequirePap;
                    RasConnection.Options.RequireMSChap = vpnModel.RequireMSChap;
                    RasConnection.Options.RequireChap = vpnModel.RequireMSChap ;
                    RasConnection.Options.RequireWin95MSChap = vpnModel.RequireMSChap;
                    RasConnection.Options.RequireMSChap2 = vpnModel.RequireMSChap2;
                    RasConnection.Options.CacheCredentials = vpnModel.CacheCredentials;
                    RasConnection.Options.UsePreSharedKey = vpnModel.UsePreSharedKey;
                    RasConnection.Options.UseLogOnCredentials = vpnModel.UseLogOnCredentials;
                    // Stores the pre-shared key, and two lines below the user name and password,
                    // for this entry; Update() then saves the other settings.
                    RasConnection.UpdateCredentials(RasPreSharedKey.Client, vpnModel.preSharedKey);
                    RasConnection.PhoneNumber = vpnModel.IP;
                    RasConnection.EncryptionType = RasEncryptionType.Optional;
                    RasConnection.Options.RemoteDefaultGateway = vpnModel.RemoteDefaultGateway;
                    RasConnection.NetworkProtocols.IPv6 = vpnModel.IPv6;
                    RasConnection.UpdateCredentials(new NetworkCredential(vpnModel.UserName, vpnModel.Password), true);
                    // Writes the changed properties back to the phone book; setter changes alone
                    // are not saved.
                    RasConnection.Update();

                    taskResponse = new TaskResponse
                    {
                        Response = $"VPN tunnel {vpnModel.Name} was modified"
                    };
                }
            }

            if (notFound)
            {
                // The new entry takes the model's name, uses the server address as its phone
                // number and uses the strategy prepared by SetStrategy.
                RasEntry entry = RasEntry.CreateVpnEntry(vpnModel.Name, vpnModel.IP, vpnModel.VpnStrategy, RasDevice.Create(vpnModel.Name, RasDeviceType.Vpn), false);

                // Added to the phone book before Update() and the credential call, which need an
                // entry that belongs to a phone book.
                rasPhoneBook.Entries.Add(entry);

                entry.Options.RequirePap = vpnModel.RequirePap;
                entry.Options.RequireMSChap = vpnModel.RequireMSChap;
                entry.PhoneNumber = vpnModel.IP;
                entry.Options.RequireWin95MSChap = vpnModel.RequireMSChap;
                entry.Options.RequireChap = vpnModel.RequireMSChap;
                entry.Options.RequireMSChap2 = vpnModel.RequireMSChap2;
                entry.Options.CacheCredentials = vpnModel.CacheCredentials;
                entry.Options.UsePreSharedKey = vpnModel.UsePreSharedKey;
                entry.Options.UseLogOnCredentials = vpnModel.UseLogOnCredentials;
                if (vpnModel.VpnStrategy == RasVpnStrategy.L2tpOnly)
                {
                    entry.EncryptionType = RasEncryptionType.Optional;
                }
                entry.EncryptionType = RasEncryptionType.Optional;
                entry.Options.RemoteDefaultGateway = vpnModel.RemoteDefaultGateway;
                entry.NetworkProtocols.IPv6 = vpnModel.IPv6;
                entry.UpdateCredentials(RasPreSharedKey.Client, vpnModel.preSharedKey);
                // Saves the options set after the Add, so the stored entry matches the model.
                entry.Update();

                taskResponse = new TaskResponse
                {
                    Response = $"VPN tunnel {vpnModel.Name} was created"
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
