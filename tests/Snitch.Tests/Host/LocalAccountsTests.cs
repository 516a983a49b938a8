using System.DirectoryServices.AccountManagement;
using System.Text.Json.Nodes;
using Snitch.Api.CompInfo.Classes.LocalUsersOperations;
using Xunit;

namespace Snitch.Tests.Host;

public class LocalAccountsTests : HostTest
{
    [Fact]
    public void UserManagerListsUsersAndGroups()
    {
        var manager = UserManager.getInstance();
        var users = new List<User>();
        var groups = new List<Group>();
        manager.getUserList(ref users);
        manager.getGroupList(ref groups);

        Assert.Equal(new[] { "Administrator", "Guest", "ivanov", "operator" }, users.Select(u => u.Name));
        Assert.True(users.Single(u => u.Name == "operator").Lockout);
        Assert.Equal("S-1-5-32-544", groups.Single(g => g.Name == "Administrators").SID);
        Assert.Equal("Users", manager.getAdminUserString("User"));
        Assert.Contains("{\"Name\":\"ivanov\",\"Enabled\":true,\"LastLogon\":\"2026-12-10T08:45:12\"}", UserManager.JsonResult);
        // An account that has never logged on is listed too.
        Assert.Contains("{\"Name\":\"Guest\",\"Enabled\":false,\"LastLogon\":null}", UserManager.JsonResult);
    }

    [Fact]
    public void CreateUserAddsAnAdministrator()
    {
        var created = UserManager.getInstance().CreateUser(
            "{\"UserName\":\"petrov\",\"Password\":\"Secret-1\",\"Rights\":\"Admin\",\"UserFIO\":\"Петров Пётр\",\"UserDescription\":\"Склад\"}");

        Assert.True(created);
        Assert.True(cAD.OldValidateCredentials("petrov", "Secret-1"));
        Assert.Equal(new[] { "Administrators" }, cAD.GetUserGroups("petrov"));
        var users = new List<User>();
        UserManager.getInstance().getUserList(ref users);
        Assert.Contains(users, u => u.Name == "petrov" && u.FullName == "Петров Пётр" && u.Description == "Склад" && u.Enabled == true);

        // A request that leaves the full name empty makes the account all the same.
        Assert.True(UserManager.getInstance().CreateUser(
            "{\"UserName\":\"sidorov\",\"Password\":\"Secret-2\",\"Rights\":\"User\",\"UserFIO\":\"\",\"UserDescription\":\"\"}"));
        Assert.Equal(new[] { "Users" }, cAD.GetUserGroups("sidorov"));
    }

    [Fact]
    public void HelpersChangeTheAccountStore()
    {
        cAD.SetUserPassword("operator", "New-pass-2", out var message);
        Assert.Equal("", message);
        Assert.True(cAD.OldValidateCredentials("operator", "New-pass-2"));

        cAD.DisableUserAccount("operator");
        Assert.False(cAD.GetUser("operator").Enabled);
        cAD.EnableUserAccount("operator");
        cAD.UnlockUserAccount("operator");
        Assert.False(cAD.IsAccountLocked("operator"));

        Assert.True(cAD.AddUserToGroup("operator", "Remote Desktop Users", out _));
        Assert.False(cAD.AddUserToGroup("operator", "Remote Desktop Users", out var again));
        Assert.Equal("operator уже состоит в этой группе!", again);
        Assert.True(cAD.RemoveUserFromGroup("operator", "Users", out _));
        Assert.Equal(new[] { "Remote Desktop Users" }, cAD.GetUserGroups("operator"));

        Assert.True(cAD.RenameUser("operator", "dispatcher", out _));
        Assert.Null(cAD.GetUser("operator"));
        Assert.True(cAD.IsUserGroupMember("dispatcher", "Remote Desktop Users"));

        Assert.True(cAD.DeleteUser("dispatcher", out _));
        Assert.False(cAD.IsUserExisiting("dispatcher"));
    }

    [Fact]
    public void UnknownUsersAndGroupsAreReported()
    {
        Assert.Null(cAD.GetUser("nobody"));
        Assert.Null(cAD.GetUserGroups("nobody"));
        Assert.False(cAD.AddUserToGroup("nobody", "Users", out var err));
        Assert.Equal("Пользователь не найден!", err);
        Assert.False(cAD.RenameUser("nobody", "somebody", out err));
        Assert.False(cAD.DeleteUser("nobody", out _));
        Assert.Null(cAD.GetGroup("Operators"));
        Assert.False(cAD.IsUserGroupMember("ivanov", "Operators"));
        Assert.False(cAD.AddUserToGroup("ivanov", "Operators", out err));
        Assert.Equal("Группа не найдена!", err);
        Assert.False(cAD.IsAccountLocked("nobody"));
        Assert.False(cAD.IsUserExpired("nobody"));
        Assert.Null(cAD.GetUserAuthorizationGroups("nobody"));
        Assert.Throws<NoMatchingPrincipalException>(() => cAD.EnableUserAccount("nobody"));
        Assert.Throws<NoMatchingPrincipalException>(() => cAD.DisableUserAccount("nobody"));
        Assert.Throws<NoMatchingPrincipalException>(() => cAD.ExpireUserPassword("nobody"));
        Assert.Throws<NoMatchingPrincipalException>(() => cAD.UnlockUserAccount("nobody"));
        // No domain controller answers here.
        Assert.False(cAD.OldValidateController());
    }

    [Fact]
    public void CreateUserFailsWhenItsGroupIsMissing()
    {
        var manager = UserManager.getInstance();
        var file = Path.Combine(HostDir, "accounts.json");
        var store = JsonNode.Parse(File.ReadAllText(file));
        var groups = store["Groups"].AsArray();
        groups.Remove(groups.Single(g => (string)g["Name"] == "Administrators"));
        File.WriteAllText(file, store.ToJsonString());

        Assert.False(manager.CreateUser(
            "{\"UserName\":\"sidorov\",\"Password\":\"Secret-3\",\"Rights\":\"Admin\",\"UserFIO\":\"Сидоров\",\"UserDescription\":\"\"}"));
        Assert.Null(cAD.GetGroup("Administrators"));
    }
}
