/*
 * Looks up, checks and changes user and group accounts through
 * System.DirectoryServices.AccountManagement, on either the local machine or a domain. Every
 * operation obtains its store through GetPrincipalContext. That method builds a Machine context
 * while the static sDomain equals this computer's name, which is its default, and a Domain context
 * otherwise, always with the shared sServiceUser and sServicePassword. Changing those static
 * fields therefore redirects every later call. Most methods first resolve a UserPrincipal through
 * GetUser, which tries the SAM account name and then Name, and then act on it. They report failure
 * as a null result, as false with an out message, or as a NoMatchingPrincipalException.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

namespace Snitch.Api.CompInfo.Classes.LocalUsersOperations
{
    /// <summary>
    /// Class for working offline with local group and user accounts etc.,
    /// Since generating a PrincipalContext object raises an exception when there is no connection to the domain server,
    /// for this there is a special handler.
    /// </summary>
    public class cAD
    {
        #region Where to look for a user in an ActiveDirectory account
        public static string sDomainDefault = "192.168.71.111";
        /// <summary>
        /// Target passed to every PrincipalContext built here. While it equals
        /// Environment.MachineName, GetPrincipalContext opens the local machine's account store
        /// rather than a domain.
        /// </summary>
        public static string sDomain = Environment.MachineName;
        public static string sDefaultRootOU = "DC=contoso,DC=com";
        /// <summary>
        /// Credentials for every context built in this class. When they are null, PrincipalContext
        /// binds with the identity of the current process.
        /// </summary>
        public static string sServiceUser = null;
        public static string sServicePassword = null;
        #endregion // Where we are looking for a user
        #region Authentication
        static bool enabl = true;
        /// <summary>
        /// Authentication of Active Directory user - uses unsecured connection
        /// </summary>
        /// <param name="sUserName">User name</param>
        /// <param name="sPassword">User password</param>
        public static bool OldValidateCredentials(string sUserName, string sPassword)
        {
            // Opens a fresh context with the service credentials and asks it to verify the given
            // pair. If the store cannot be reached, the context constructor throws, so the caller
            // gets an exception rather than false.
            return GetPrincipalContext().ValidateCredentials(sUserName, sPassword);
        }

        /// <summary>
        /// Verify that the service can connect to the domain
        /// </summary>
        public static bool OldValidateController()
        {
            string message;
            // Uses the non-throwing factory so that an unreachable domain gives false instead of
            // an exception. The failure message is not passed on.
            using var ctx = TryGetPrincipalContext(out message);
            if (ctx == null)
                return false;

            // Connecting counts as the shared service account itself being accepted by the domain.
            return ctx.ValidateCredentials(sServiceUser, sServicePassword);
        }

        /// <summary>
        /// Returns true if the user account has no expiration date
        /// </summary>
        public static bool IsUserExpired(string sUserName)
        {
            // True only when the user is found and AccountExpirationDate is null, that is, no
            // expiry date is set. An unknown user gives false.
            UserPrincipal oUserPrincipal = GetUser(sUserName);
            return oUserPrincipal != null && oUserPrincipal.AccountExpirationDate == null;
        }

        /// <summary>
        /// Returns true if the user account exists
        /// </summary>
        public static bool IsUserExisiting(string sUserName)
        {
            // Any failure inside GetUser, including a directory error it catches, is reported here
            // as a user that does not exist.
            if (GetUser(sUserName) == null)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Check if the account is locked,
        /// Returns true if it is locked
        /// </summary>
        public static bool IsAccountLocked(string sUserName)
        {
            UserPrincipal oUserPrincipal = GetUser(sUserName);
            // The short-circuit keeps IsAccountLockedOut from running on a missing user, which
            // therefore counts as not locked.
            return oUserPrincipal != null && oUserPrincipal.IsAccountLockedOut();
        }
        #endregion
        #region Work with users and groups
        /// <summary>
        /// User search
        /// </summary>
        public static UserPrincipal GetUser(string sUserName)
        {
            // Each call opens its own context. The returned principal stays bound to it, so the
            // context is disposed only on the paths that return null.
            PrincipalContext oPrincipalContext = GetPrincipalContext();
            UserPrincipal oUserPrincipal = new UserPrincipal(oPrincipalContext);
            UserPrincipal user = null;
            // Blank input is rejected before any query. For example, "  " trims to "", and the
            // method returns null.
            sUserName = sUserName?.Trim();
            if (sUserName != null && sUserName != "")
            {

                try
                {
                    // The first pass is an exact match on SAM account name, using the principal as
                    // a query-by-example filter.
                    oUserPrincipal.SamAccountName = sUserName;
                    PrincipalSearcher principalSearcher = new PrincipalSearcher(oUserPrincipal);
                    user = principalSearcher.FindOne() as UserPrincipal;
                    if (user == null)
                    {
                        // The second pass clears the SAM filter and matches on Name instead.
                        // FindOne returns the first hit if several accounts share that name.
                        oUserPrincipal.SamAccountName = null;
                        oUserPrincipal.Name = sUserName;
                        principalSearcher.Dispose();
                        principalSearcher = new PrincipalSearcher(oUserPrincipal);
                        user = principalSearcher.FindOne() as UserPrincipal;
                    }
                    principalSearcher.Dispose();
                }
                catch (Exception)
                {
                    // A directory error, such as an unreachable server or refused credentials,
                    // gives the same null result as not found.
                    oPrincipalContext.Dispose();
                    return null;
                }

                return user;
            }

            else
            {
                oPrincipalContext.Dispose();

                return null;
            }
        }

        /// <summary>
        /// Poisk usera v AD
        /// </summary>
        public static UserPrincipal GetUser(string sUserName, out string user_err)
        {
            // Unlike the other overload, this resolves the user through FindByIdentity, which
            // accepts several identity formats. It also reports the outcome through user_err.
            PrincipalContext oPrincipalContext = GetPrincipalContext();
            
            UserPrincipal user = null;
            sUserName = sUserName?.Trim();
            if (sUserName != null && sUserName != "")
            {

                try
                {
                    user = UserPrincipal.FindByIdentity(oPrincipalContext, sUserName);
                }
                catch (Exception ex)
                {
                    user_err = ex.Message;
                   
                    return null;
                }
                
                // user_err becomes "ok" whenever the lookup did not throw, even if no user matched
                // and the result is null.
                user_err = "ok";
                return user;
            }

            else
            {
                // An empty or whitespace-only login returns null with a fixed error text.
                user_err = "Пустой логин";
                return null;
            }
        }

        /// <summary>
        /// Finding group
        /// </summary>
        public static GroupPrincipal GetGroup(string sGroupName)
        {
            // Only the exact empty string short-circuits to null. Other names are not trimmed and
            // are matched against SamAccountName only.
            if (sGroupName != "")
            {
                PrincipalContext oPrincipalContext = GetPrincipalContext();

                GroupPrincipal oGroupPrincipal = new GroupPrincipal(oPrincipalContext);
                oGroupPrincipal.SamAccountName = sGroupName;
                PrincipalSearcher principalSearcher = new PrincipalSearcher(oGroupPrincipal);
                GroupPrincipal group = principalSearcher.FindOne() as GroupPrincipal;
                principalSearcher.Dispose();

                // The context is left open because the returned group is bound to it.
                return group;
            }

            else
                return null;
        }

        /// <summary>
        /// Setting the user account password
        /// </summary>
        public static void SetUserPassword(string sUserName, string sNewPassword, out string sMessage)
        {
            try
            {
                // If the user is not found, the SetPassword call below throws and the catch fills
                // sMessage. Callers therefore read string.Empty as success and any other text as
                // failure.
                UserPrincipal oUserPrincipal = GetUser(sUserName);

                oUserPrincipal.SetPassword(sNewPassword);
                oUserPrincipal.Dispose();
                sMessage = string.Empty;
            }
            catch (Exception ex)
            {
                sMessage = ex.Message;
            }
        }

        /// <summary>
        /// Activating a user account - enabling
        /// </summary>
        public static void EnableUserAccount(string sUserName)
        {
            // A missing user throws NoMatchingPrincipalException before the using block is
            // entered. Nothing is persisted until Save.
            using (UserPrincipal oUserPrincipal = GetUser(sUserName) ?? throw new NoMatchingPrincipalException("Пользователь не найден!"))
            {
                oUserPrincipal.Enabled = true;
                oUserPrincipal.Save();
            }
        }

        /// <summary>
        /// Disabling the user account
        /// </summary>
        public static void DisableUserAccount(string sUserName)
        {
            using (UserPrincipal oUserPrincipal = GetUser(sUserName) ?? throw new NoMatchingPrincipalException("Пользователь не найден!"))
            {
                oUserPrincipal.Enabled = false;
                oUserPrincipal.Save();
            }
        }

        /// <summary>
        /// Force password change at next login
        /// </summary>
        public static void ExpireUserPassword(string sUserName)
        {
            using (UserPrincipal oUserPrincipal = GetUser(sUserName) ?? throw new NoMatchingPrincipalException("Пользователь не найден!"))
            {
                // PasswordNeverExpires is cleared first so that the forced expiry is not
                // overridden by a never-expiring password.
                oUserPrincipal.PasswordNeverExpires = false;
                oUserPrincipal.ExpirePasswordNow();

                // Also sets PasswordExpired to 1 on the underlying DirectoryEntry and commits it
                // at once, before the principal's own Save.
                DirectoryEntry deUser = oUserPrincipal.GetUnderlyingObject() as DirectoryEntry;
                deUser.Properties["PasswordExpired"].Value = 1;
                deUser.CommitChanges();

                oUserPrincipal.Save();
            }
        }

        /// <summary>
        /// Unlocking a user account
        /// </summary>
        public static void UnlockUserAccount(string sUserName)
        {
            using (UserPrincipal oUserPrincipal = GetUser(sUserName) ?? throw new NoMatchingPrincipalException("Пользователь не найден!"))
            {
                // UnlockAccount clears the lockout, and Save then persists the principal.
                oUserPrincipal.UnlockAccount();
                oUserPrincipal.Save();
            }
        }

        /// <summary>
        /// Rename user
        /// </summary>
        /// <param name="sUserName">Acount user name</param>
        /// <param name="sNewUserName">New user name</param>
        public static bool RenameUser(string sUserName, string sNewUserName, out string err)
        {
            try
            {
                // Looks the user up with FindByIdentity rather than GetUser, so any identity
                // format it accepts works here. The rename itself is done by Rename and
                // CommitChanges on the underlying DirectoryEntry.
                UserPrincipal oUserPrincipal = UserPrincipal.FindByIdentity(GetPrincipalContext(), sUserName);

                // A missing user or a null new name returns false with a fixed parameter-error
                // message. An empty new name is still passed to Rename.
                if (oUserPrincipal != null && sNewUserName != null)
                {
                    DirectoryEntry de = (DirectoryEntry)oUserPrincipal.GetUnderlyingObject();
                    de.Rename(sNewUserName);
                    de.CommitChanges();
                    de.Close();
                }
                else
                {
                    err = "Ошибка в передаваемых параметрах!";
                    return false;
                }
                err = null;
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Delete user account
        /// </summary>
        public static bool DeleteUser(string sUserName, out string ex)
        {
            try
            {
                // If the user is not found, the Delete call throws inside the using, and the
                // exception's message is returned with false.
                using (UserPrincipal oUserPrincipal = GetUser(sUserName))
                {
                    oUserPrincipal.Delete();
                };
                ex = null;
                return true;
            }
            catch (Exception e)
            {
                ex = e.Message;
                return false;
            }
        }

        #region User <> Group Relation Method

        /// <summary>
        /// Adding a user to an existing group
        /// </summary>
        public static bool AddUserToGroup(string sUserName, string sGroupName, out string err)
        {
            // Resolves the user, delegates to the principal overload, and disposes the user
            // afterwards. An unknown user gives false with a fixed message.
            UserPrincipal oUserPrincipal = GetUser(sUserName);
            if (oUserPrincipal != null)
            {
                bool res = AddUserToGroup(oUserPrincipal, sGroupName, out err);
                oUserPrincipal.Dispose();
                return res;
            }
            err = "Пользователь не найден!";
            return false;
        }

        /// <summary>
        /// Adding a user to an existing group
        /// </summary>
        public static bool AddUserToGroup(UserPrincipal oUserPrincipal, string sGroupName, out string err)
        {
            try
            {
                using (GroupPrincipal oGroupPrincipal = GetGroup(sGroupName))
                {
                    if (oUserPrincipal != null && oGroupPrincipal != null)
                    {
                        // Membership is checked by name, so IsUserGroupMember looks up both the
                        // user and the group again with new contexts. An existing member gives
                        // false with a message instead of a second add.
                        if (!IsUserGroupMember(oUserPrincipal.Name, sGroupName))
                        {
                            oGroupPrincipal.Members.Add(oUserPrincipal);
                            // Save on the group is what persists the new membership.
                            oGroupPrincipal.Save();
                        }
                        else
                        {
                            err = oUserPrincipal.Name + " уже состоит в этой группе!";
                            return false;
                        }
                    }
                    else
                    {
                        err = oUserPrincipal == null ? "Пользователь не найден!" : "Группа не найдена!";
                        return false;
                    }
                }
                err = string.Empty;
                return true;
            }
            catch (Exception e)
            {
                err = e.Message.ToString();
                return false;
            }
        }
        /// <summary>
        /// Remove user from group
        /// </summary>
        public static bool RemoveUserFromGroup(string sUserName, string sGroupName, out string err)
        {
            try
            {
                // If both accounts exist but the user is not a member, nothing changes and the
                // method still returns true with an empty err, so repeated removals succeed.
                using (UserPrincipal oUserPrincipal = GetUser(sUserName))
                using (GroupPrincipal oGroupPrincipal = GetGroup(sGroupName))
                    if (oUserPrincipal != null && oGroupPrincipal != null && IsUserGroupMember(sUserName, sGroupName))
                    {
                        oGroupPrincipal.Members.Remove(oUserPrincipal);
                        oGroupPrincipal.Save();
                    }
                    else if (oUserPrincipal == null || oGroupPrincipal == null)
                    {
                        err = oUserPrincipal == null ? "Пользователь не найден!" : "Группа не найдена!";
                        return false;
                    }

                err = string.Empty;
                return true;
            }
            catch (Exception e)
            {
                err = e.Message.ToString();
                return false;
            }
        }

        /// <summary>
        /// Check the user is a member of the group
        /// </summary>
        public static bool IsUserGroupMember(string sUserName, string sGroupName)
        {
            // False also covers a missing user or group. Both principals are disposed when the
            // check ends.
            Boolean bIsMember = false;

            using (UserPrincipal oUserPrincipal = GetUser(sUserName))
            using( GroupPrincipal oGroupPrincipal = GetGroup(sGroupName))
                if (oUserPrincipal != null && oGroupPrincipal != null)
                {
                    // Members holds the group's direct members, so membership gained only through
                    // a nested group is not counted.
                    bIsMember = oGroupPrincipal.Members.Contains(oUserPrincipal);
                }
            
            return bIsMember;
        }

        #endregion // User <> Group Relation Method

        #region Get User <> Group Relations Method
        /// <summary>
        ///  Get a list of groups in which the user is a member
        /// </summary>
        public static List<string> GetUserGroups(string sUserName)
        {
            // Passes GetUser's result straight through, so an unknown user gives null rather than
            // an empty list.
            return GetUserGroups(GetUser(sUserName));
        }

        /// <summary>
        /// Get a list of groups in which the user is a member
        /// </summary>
        public static List<string> GetUserGroups(UserPrincipal sUserPrincipal)
        {
            List<string> grList = new List<string>();

            sUserPrincipal?.GetUnderlyingObject();

            using PrincipalContext oPrincipalContext = GetPrincipalContext();

            if (sUserPrincipal != null)
            {
                try
                {
                    // GetGroups with an explicit context finds the user's groups within that
                    // store, and only their names are collected.
                    using (PrincipalSearchResult<Principal> groupList = sUserPrincipal.GetGroups(oPrincipalContext))
                    {
                        foreach (Principal result in groupList)
                        {
                            grList.Add(result.Name);
                        }
                    }

                }
                catch
                {
                    // Any error while enumerating returns null, the same result as a missing user.
                    return null;
                }

            }
            else
                return null;

            return grList;
        }
        /// <summary>
        /// Get the workstations the user is permitted to log on to
        /// </summary>
        /// <param name="sUserPrincipal"></param>
        public static List<string> GetUserPermittedWorkstations(UserPrincipal sUserPrincipal)
        {
            List<string> stList = new List<string>();

            // A null user gives null. An empty PermittedWorkstations collection gives an empty
            // list.
            if (sUserPrincipal != null)
            {
                foreach (string i in sUserPrincipal.PermittedWorkstations)
                {
                    stList.Add(i);
                }
               
            }
            else
                return null;
            return stList;
        }

        /// <summary>
        /// Get a list of Principal groups from a User Principal
        /// </summary>
        public static List<GroupPrincipal> GetUserGroupsPrincipal(string sUserName)
        {
            return GetUserGroupsPrincipal(GetUser(sUserName));
        }

        /// <summary>
        /// Get a list of Principal groups from a User Principal
        /// </summary>
        public static List<GroupPrincipal> GetUserGroupsPrincipal(UserPrincipal sUserPrincipal)
        {
            List<GroupPrincipal> gList = new List<GroupPrincipal>();

            PrincipalContext oPrincipalContext = GetPrincipalContext();

            if (sUserPrincipal != null)
            {
                // The returned groups stay bound to the context opened here, so it is not
                // disposed.
                using (PrincipalSearchResult<Principal> groupList = sUserPrincipal.GetGroups(oPrincipalContext))
                {
                    foreach (GroupPrincipal result in groupList)
                    {
                        gList.Add(result);
                    }
                    return gList;
                }
            }
            else
                return null;
        }

        /// <summary>
        ///  Get a list of groups in which the user is a member
        /// </summary>
        public static List<string> GetUserAuthorizationGroups(string sUserName)
        {
            // Unlike GetUserGroups, this uses GetAuthorizationGroups, which expands nested
            // membership and returns security groups.
            List<string> grList = new List<string>();

            using PrincipalContext oPrincipalContext = GetPrincipalContext();

            UserPrincipal oUserPrincipal = GetUser(sUserName);
            if (oUserPrincipal == null)
                return null;

            // Errors during enumeration propagate from this overload. The principal overload
            // instead returns null.
            using (PrincipalSearchResult<Principal> groupList = oUserPrincipal.GetAuthorizationGroups())
            {
                foreach (Principal result in groupList)
                {
                    grList.Add(result.Name);
                }
            }
            return grList;
        }

        /// <summary>
        /// Get a list of groups in which the user is a member
        /// </summary>
        public static List<string> GetUserAuthorizationGroups(UserPrincipal sUserPrincipal)
        {
            List<string> grList = new List<string>();

            try
            {
                // A null principal throws inside the try and yields null, as does any failure
                // while expanding the groups.
                using (PrincipalSearchResult<Principal> groupList = sUserPrincipal.GetAuthorizationGroups())
                {
                    foreach (Principal result in groupList)
                    {
                        grList.Add(result.Name);
                    }
                }

            }
            catch
            {
                return null;
            }

            return grList;
        }

        #endregion // Get User <> Group Relations Method

        #endregion // Работа с пользователями и группами

        #region Support method
        /// <summary>
        /// Getting PrincipalContext, if not, an exception occurs
        /// </summary>
        public static PrincipalContext TryGetPrincipalContext(out string sMessage)
        {
                try
                {
                    // Constructing a Domain context contacts the server. An unreachable domain
                    // therefore throws here and becomes a null result with the message in
                    // sMessage. This method always builds a Domain context, even when sDomain is
                    // the machine name.
                    PrincipalContext oPrincipalContext = new PrincipalContext(ContextType.Domain, sDomain,sServiceUser, sServicePassword);

                    sMessage = string.Empty;
                    return oPrincipalContext;
                }
                catch (Exception e)
                {
                    sMessage = e.Message;
                    return null;
                }
            
        }

        /// <summary>
        /// Getting PrincipalContext, if not, an exception occurs
        /// </summary>
        public static PrincipalContext TryGetPrincipalContext(string sUserName, string sPassword ,out string sMessage)
        {
                try
                {
                    // Works like the other overload but binds with the caller's credentials
                    // instead of the shared service account.
                    PrincipalContext oPrincipalContext = new PrincipalContext(ContextType.Domain, sDomain, sUserName, sPassword);

                    sMessage = string.Empty;
                    return oPrincipalContext;
                }
                catch (Exception e)
                {
                    sMessage = e.Message;
                    return null;
                }
            
        }

        /// <summary>
        /// Getting PrincipalContext, if not, an exception occurs
        /// </summary>
        public static PrincipalContext GetPrincipalContext(string sOU = "")
        {
            // These constructors throw on failure, unlike TryGetPrincipalContext. With no OU, the
            // context type follows sDomain: Machine when it equals this computer's name, Domain
            // otherwise.
            if (string.IsNullOrEmpty(sOU))
            {
                if (Environment.MachineName == sDomain)
                {
                    return new PrincipalContext(ContextType.Machine, sDomain, sServiceUser, sServicePassword);
                }
                else
                {
                    return new PrincipalContext(ContextType.Domain, sDomain, sServiceUser, sServicePassword);
                }
            }
            else
            {
                // A non-empty sOU becomes the container distinguished name under which the Domain
                // context searches. This path never builds a Machine context.
                return new PrincipalContext(ContextType.Domain, sDomain, sOU, sServiceUser, sServicePassword);
            }

        }
        #endregion // Вспомогательный метод

    }
}
