/*
 * Manages local Windows accounts through the WinNT directory provider and
 * System.DirectoryServices.AccountManagement. UserManager is a lazily created singleton whose
 * constructor loads the machine's groups and then its users into GroupList and UserList. The
 * loaded groups drive later lookups, such as finding the administrators or users group by
 * well-known SID or by localized name. CreateUser takes a JSON WindowsLocalUserModel, creates the
 * account, adds it to one of those groups and saves its password settings. JsonResult builds a
 * fresh UserManager and returns its users, reduced to name, enabled state and last logon, as JSON.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Net.Sockets;
using System.Reflection.Metadata;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;


namespace Snitch.Api.CompInfo.Classes.LocalUsersOperations
{
    public class Group
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        public string Description { get; set; }
        public string Domain { get; set; }
        public DateTime InstallDate { get; set; }
        public bool BLocalAccount { get; set; }
        public string SLocalAccount { get; set; }

        public bool IsSecurityGroup { get; set; }
        public string SID { get; set; }
        public byte SIDType { get; set; }
        public string Status { get; set; }
    }


    /// <summary>
    /// ConvertToSAN copies the first samAccountName value from a directory search result. It leaves
    /// SamAccountName null when that property is missing or empty.
    /// </summary>
    public class SAN
    {
        public string SamAccountName { get; set; }
        public static SAN ConvertToSAN(SearchResult result)
        {
            var sam = new SAN();

            if (result.Properties["samAccountName"] != null &&
                result.Properties["samAccountName"].Count > 0)
            {
                sam.SamAccountName = result.Properties["samAccountName"][0].ToString();
            }

            return sam;
        }
    }

    public class User
    {
        public string Name { get; set; }
        public string SamAccountName { get; set; }
        public string FullName { get; set; }
        public uint AccountType { get; set; }
        public string Caption { get; set; }
        public string Description { get; set; }
        public bool? Enabled { get; set; }
        public string Domain { get; set; }
        public DateTime InstallDate { get; set; }
        public DateTime? LastLogon { get; set; }
        public bool LocalAccount { get; set; }
        public bool Lockout { get; set; }
        public bool PasswordChangeable { get; set; }
        public bool PasswordExpires { get; set; }
        public bool PasswordRequired { get; set; }
        public string SID { get; set; }
        public byte SIDType { get; set; }
        public string Status { get; set; }

        public List<Group> Groups { get; set; }
    }

    /// <summary>
    /// The constructor loads groups before users, so group-based lookups such as getAdminString and
    /// GetGroupsForUser have data as soon as an instance exists.
    /// </summary>
    public class UserManager
    {
        protected static int LOCALGROUP_MEMBERS_INFO_1_SIZE;
        protected static int LOCALGROUP_INFO_1_SIZE;

        internal static int select;
        public List<User> UserList = new List<User>();
        public List<Group> GroupList = new List<Group>();
        
        private static UserManager instance = null;
        private static object syncRoot = new Object();
        protected UserManager() 
        {
           getGroupList(ref GroupList);
           getUserList(ref UserList);
        }
        /// <summary>
        /// Double-checked locking. The outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both saw null from each building an instance.
        /// </summary>
        public static UserManager getInstance()
        {
            if (instance == null) {
                
                lock (syncRoot) {
                    if (instance == null)
                    {
                        instance = new UserManager();
                    }
                }
            }
            return instance;
        }
        public bool UserCreated { get; set; }
        public bool PassChangeComplete { get; set; }
        public bool AddToGroupComplete { get; set; }

        public bool CreateUser(string UserJSON) 
        {
            bool result = false;
            // Deserialization sits outside the try, so malformed JSON throws to the caller instead
            // of returning false.
            var user = JsonSerializer.Deserialize<WindowsLocalUserModel>(UserJSON);
            try
            {
                DirectoryEntry AD = new DirectoryEntry();
                AD = new DirectoryEntry("WinNT://" + Environment.MachineName);
                
                // Children.Add only stages the entry. The account exists on the machine only after
                // CommitChanges below.
                DirectoryEntry newUser = AD.Children.Add(user.UserName, "user");

                newUser.Invoke("SetPassword", new object[] { user.Password });

                if (!string.IsNullOrEmpty(user.UserFIO))
                {                    
                    newUser.Invoke("Put", new object[] { "FullName", user.UserFIO });
                }
                if (!string.IsNullOrEmpty(user.UserDescription))
                { 
                    newUser.Invoke("Put", new object[] { "Description", user.UserDescription });
                }

                // From this point the account exists, so if a later step fails the method returns
                // false while the new user stays on the machine.
                newUser.CommitChanges();

                DirectoryEntry grp;

                // Rights must equal "Admin" exactly, including case. Any other value, including
                // null, puts the user in the users group.
                if (user.Rights == "Admin") 
                {
                    grp = AD.Children.Find(getAdminString(GroupList), "group");
                }
                else 
                {
                    grp = AD.Children.Find(getUserString(GroupList), "group");
                }

                if (grp != null)
                {
                    // The membership is added using the new user's ADsPath.
                    grp.Invoke("Add", new object[] { newUser.Path.ToString() });
                }

                // The principal is fetched after CommitChanges, so it refers to the committed
                // account. Of the two PasswordNotRequired assignments the last one wins, so false
                // is what Save writes.
                UserPrincipal currUserPri = cAD.GetUser(user.UserName);
                currUserPri.PasswordNeverExpires = false;
                currUserPri.UserCannotChangePassword = false;
                currUserPri.PasswordNotRequired = true;
                currUserPri.PasswordNotRequired = false;
                currUserPri.Save();
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                return result;
            }
            return result;
        }

        /// <summary>
        /// Returns the name of the first group whose SID is S-1-5-32-544, the built-in
        /// Administrators group, or whose name is that group's English or Russian name. This lets
        /// it work on localized systems. It returns an empty string when no group matches.
        /// </summary>
        private string getAdminString(List<Group> groups) 
        {
            foreach (var group in groups)
            {
                if (group.SID == "S-1-5-32-544" || group.Name == "Администраторы" || group.Name == "Administrators")
                {
                    return group.Name;
                }
            }
            return "";
        }

        /// <summary>
        /// Same search for the built-in Users group, SID S-1-5-32-545.
        /// </summary>
        private string getUserString(List<Group> groups)
        {
            foreach (var group in groups)
            {
                if (group.SID == "S-1-5-32-545" || group.Name == "Пользователи" || group.Name == "Users")
                {
                    return group.Name;
                }
            }
            return "";
        }

        /// <summary>
        /// Maps a Rights value to a group name. "Admin" gives the administrators group and anything
        /// else gives the users group; either result is empty when GroupList has no match.
        /// </summary>
        public string getAdminUserString(string AdminUser) 
        {
            if (AdminUser == "Admin")
            {
                return getAdminString(GroupList);
            }
            else
            {
                return getUserString(GroupList); ;
            }
        }
        /// <summary>
        /// Appends to the passed list without clearing it, so each call adds the full set of groups
        /// again. The constructor calls it once, on an empty list.
        /// </summary>
        public void getGroupList(ref List<Group> GroupList)
        {
            using DirectoryEntry AD = new DirectoryEntry("WinNT://" + Environment.MachineName);
            foreach (DirectoryEntry child in AD.Children)
            {
                using (child)
                if (child.Properties["groupType"].Count!=0)
                {
                    using GroupPrincipal currGrp = cAD.GetGroup(child.Name);
                    GroupList.Add(new Group
                    {
                        Name = currGrp.Name,
                        Description = currGrp.Description,
                        Domain = currGrp.Context.Name,
                        SLocalAccount = currGrp.GroupScope.ToString(),
                        SID = currGrp.Sid.Value,
                        IsSecurityGroup = currGrp.IsSecurityGroup.Value
                    });
                }     
            }
        }

        public void getUserList(ref List<User> UserList)
        {
            // Cleared first, so a repeated call rebuilds the list rather than extending it.
            UserList.Clear();
            using DirectoryEntry AD = new DirectoryEntry("WinNT://" + Environment.MachineName);
            foreach (DirectoryEntry child in AD.Children)
            {
                using (child)
                if (child.Properties["UserFlags"].Count != 0)
                {
                    using UserPrincipal currUserPri = cAD.GetUser(child.Name);
                    UserList.Add(new User
                    {
                        Name = child.Name,
                        FullName = child.Properties["FullName"].Value.ToString(),
                        Description = child.Properties["Description"].Value.ToString(),
                        Domain = currUserPri.Context.Name,
                        Enabled = currUserPri.Enabled,
                        LastLogon = currUserPri.LastLogon,
                        Lockout = currUserPri.IsAccountLockedOut()
                    });


                }
            }
        }

        /// <summary>
        /// Checks the user's membership in each cached group through AccountManagement. If the user
        /// or a group cannot be resolved, that check is skipped, so an unknown user gets an empty
        /// list.
        /// </summary>
        internal List<Group> GetGroupsForUser(string UserName)
        {
            List<Group> usergroup = new List<Group>();
            List<Group> currGroups = this.GroupList;
            UserPrincipal currUserPri = cAD.GetUser(UserName);
            foreach (var group in currGroups)
            {
                using (GroupPrincipal currGroupPri = cAD.GetGroup(group.Name))
                {
                    if (currUserPri != null && currGroupPri != null)
                    {
                        if (currGroupPri.Members.Contains(currUserPri))
                        {
                            usergroup.Add(group);
                        }
                    }
                }
            }
            return usergroup;
        }
        /// <summary>
        /// Returns the first group in list order that is Administrators, Users or Guests, matched
        /// by SID or name. List order decides, not rank: for [Users, Administrators] it returns
        /// Users. It returns an empty string when nothing matches.
        /// </summary>
        public string getStringGroup(List<Group> groups) 
        {
            foreach (var group in groups)
            {
                if (group.SID == "S-1-5-32-544" || group.Name=="Администраторы" || group.Name=="Administrators")
                {
                    return group.Name;
                }
                else if (group.SID == "S-1-5-32-545" || group.Name == "Пользователи" || group.Name == "Users")
                {
                    return group.Name;
                }
                else if (group.SID == "S-1-5-32-546" || group.Name == "Гости" || group.Name == "Guests")
                {
                    return group.Name;
                }
            }
            return "";
        }

       

        public static string JsonResult 
        {
            get 
            {
                return getuserlistJson().Result;
            }
        }

        /// <summary>
        /// Builds a new UserManager instead of calling getInstance, so each call re-reads the
        /// machine. The constructor runs outside the try, so its exceptions reach the caller
        /// through Result.
        /// </summary>
        private async static Task<string> getuserlistJson() 
        {

            string json = "";
            UserManager us = new UserManager();
            try
            {
                List<WindowsLocalUserOut> users = new List<WindowsLocalUserOut>();

                foreach (User user in us.UserList)
                {
                    // A failure while mapping one user skips only that user.
                    try
                    {
                        WindowsLocalUserOut usr = new WindowsLocalUserOut()
                        {
                            Name = user.Name,
                            Enabled = user.Enabled,
                            LastLogon = user.LastLogon
                        };
                        users.Add(usr);
                    }
                    catch { }
                }
                json = JsonSerializer.Serialize(users);
                us = null;
                return json;
            }
            catch 
            {
                us = null;
                return json;
            }
            


        }
    }

        /// <summary>
        /// The JSON shape CreateUser expects. Keys must match these property names exactly, because
        /// default serializer options are case-sensitive.
        /// </summary>
        class WindowsLocalUserModel
        {
            public string UserName { get; set; }
            public string Password { get; set; }
            public string Rights { get; set; }
            public string UserFIO { get; set; }
            public string UserDescription { get; set; }
        }
/// <summary>
/// The reduced user record that JsonResult serializes.
/// </summary>
public class WindowsLocalUserOut
{
    public string Name { get; set; }
    public bool? Enabled { get; set; }
    public DateTime? LastLogon { get; set; }
}

}
