/*
 * Runs a one-time local account task from the JSON in Additional. If the named user is missing it
 * is created; otherwise its password is reset and it is added to the group derived from Rights.
 * The outcome text is serialized into a MonitoringInformationModel, and afterwards WasRunned makes
 * later calls return null. The single instance comes from a lock-guarded getInstance.
 */
using System.DirectoryServices.AccountManagement;
using System.Text.Json;
using Snitch.Api.CompInfo.Classes.LocalUsersOperations;
using LanteTia.Interfaces;
using LanteTia.Models;

namespace LanteTia.UniversalTasks
{
    class LocalUserCreator : IUniversalTask,IUseAdditional, IRunsLimited
    {
        private static LocalUserCreator instance;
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

        protected LocalUserCreator()
        {
            Timer = new System.Timers.Timer();
            TimesTaken = 0;
            WasRunned = false;
        }

        public static LocalUserCreator getInstance()
        {
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null) instance = new LocalUserCreator();
                }
            }
            return instance;
        }

        public MonitoringInformationModel GetMonitoringModelToSend()
        {
          
            TaskResponse taskResponse = null;
            MonitoringInformationModel monitoringInformationModel=null;

            // Once a run has finished, nothing more is done or reported.
            if (WasRunned)
            {
                return monitoringInformationModel;
            }

            // A parse error escapes here before WasRunned is set, so a later call tries again.
            LocalUserModel localUserModel = JsonSerializer.Deserialize<LocalUserModel>(Additional);

            using UserPrincipal user = cAD.GetUser(localUserModel.UserName);

            UserManager userManager = UserManager.getInstance();

            // A null lookup means the account is absent; CreateUser receives the raw Additional
            // JSON, not the parsed model.
            if (user == null)
            {
                userManager.UserCreated = userManager.CreateUser(Additional);
                taskResponse = new TaskResponse
                {
                    Response = userManager.UserCreated ? $"User {localUserModel.UserName} was added" : $"User {localUserModel.UserName} was not added"
                };

            }
            else
            {
                user.SetPassword(localUserModel.Password);

                // The group name is derived from Rights; the out result is discarded, so the
                // response says "modified" whatever the group call did.
                cAD.AddUserToGroup(localUserModel.UserName, userManager.getAdminUserString(localUserModel.Rights), out _);

                taskResponse = new TaskResponse
                {
                    Response = $"User {localUserModel.UserName} was modified"
                };
            }

            // Set on both branches, so a failed creation is not retried.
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
