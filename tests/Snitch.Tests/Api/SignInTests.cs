using System.Net;
using Servers;
using Snitch.Api.User;
using Snitch.Api.User.Models;
using Snitch.Client.Service;
using Xunit;

namespace Snitch.Tests.Api;

[Collection("Api")]
public class SignInTests(ApiFixture api)
{
    [Fact]
    public void FirstStartRegistersNextStartAuthenticatesAndASecondConnectRefreshes()
    {
        api.NewStart();
        var connector = Connector.getInstance(Connector.TypeOfConnector.Global, null);
        connector.Connect();
        Assert.Equal("/api/Users/register", api.Server.Paths.Last());
        var user = new FileReader<UserModel>(Connector.GlobalPath).ReadFromFile(UserModel.FileNameToSave);
        Assert.Equal(connector.AuthenticateResponse.Username, user.Username);
        Assert.DoesNotContain(user.Username, File.ReadAllText(Connector.GlobalPath + UserModel.FileNameToSave));
        Assert.Equal(connector.Token, new FileReader<TokenModel>(Connector.GlobalPath).ReadFromFile(TokenModel.FileNameToSave).CurrentToken);

        connector.Connect();
        Assert.Equal("/api/Users/refresh-token", api.Server.Paths.Last());

        api.NewStart(keepFiles: true);
        var next = Connector.getInstance(Connector.TypeOfConnector.Global, null);
        next.Connect();
        Assert.Equal("/api/Users/authenticate", api.Server.Paths.Last());
        Assert.Equal(connector.AuthenticateResponse.Id, next.AuthenticateResponse.Id);
        Assert.True(next.IsConnected);
    }

    [Fact]
    public void LvucConnectorSignsInAtTheGivenAddress()
    {
        api.NewStart();
        var connector = Connector.getInstance(Connector.TypeOfConnector.LVUC, api.Address);
        connector.Connect();
        Assert.True(connector.IsConnected);
        Assert.NotNull(connector.Token);
    }

    [Fact]
    public void WrongPasswordOrServerDownMakesConnectThrow()
    {
        api.NewStart();
        Connector.getInstance(Connector.TypeOfConnector.Global, null).Connect();
        var user = new FileReader<UserModel>(Connector.GlobalPath).ReadFromFile(UserModel.FileNameToSave);
        user.Password += "x";
        new FileSaver(Connector.GlobalPath).SaveToFile(user);
        api.NewStart(keepFiles: true);
        var connector = Connector.getInstance(Connector.TypeOfConnector.Global, null);
        Assert.Throws<WebException>(() => connector.Connect());
        Assert.False(connector.IsConnected);

        api.NewStart();
        Assert.ThrowsAny<Exception>(() => Connector.getInstance(Connector.TypeOfConnector.Global, ApiFixture.DeadAddress()).Connect());
    }

    [Fact]
    public async Task ReplyWithoutTheRefreshTokenCookieFails()
    {
        await using var server = new ApiServer("127.0.0.1", 0, ApiFixture.Certificate);
        var register = server.Routes["/api/Users/register"];
        server.Routes["/api/Users/register"] = call =>
        {
            var reply = register(call);
            call.SetCookie = null;
            return reply;
        };

        api.NewStart();
        var connector = Connector.getInstance(Connector.TypeOfConnector.Global, new() { IP = "127.0.0.1", Port = server.Port });
        Assert.Throws<NullReferenceException>(() => connector.Connect());
        Assert.False(File.Exists(Connector.GlobalPath + UserModel.FileNameToSave));
    }

    [Fact]
    public async Task FailedRegistrationIsRetriedAndAZeroIdIsNoSignIn()
    {
        await using var server = new ApiServer("127.0.0.1", 0, ApiFixture.Certificate);
        var register = server.Routes["/api/Users/register"];
        var failures = 1;
        server.Routes["/api/Users/register"] = call => failures-- > 0 ? new ApiServer.Reply(500) : register(call);

        api.NewStart();
        var address = new ConnectionInfoModel { IP = "127.0.0.1", Port = server.Port };
        var connector = Connector.getInstance(Connector.TypeOfConnector.Global, address);
        Assert.Throws<WebException>(() => connector.Connect());
        connector.Connect();
        Assert.Equal("/api/Users/register", server.Paths.Last());
        Assert.True(connector.IsConnected);

        var authenticate = server.Routes["/api/Users/authenticate"];
        server.Routes["/api/Users/authenticate"] = call =>
        {
            authenticate(call);
            return ApiServer.Reply.Json(new AuthenticateResponse());
        };
        api.NewStart(keepFiles: true);
        connector = Connector.getInstance(Connector.TypeOfConnector.Global, address);
        connector.Connect();
        Assert.Equal("/api/Users/authenticate", server.Paths.Last());
        Assert.False(connector.IsConnected);
    }

    [Fact]
    public void SettingsSavedFromAnAddressPointTheNextStartThere()
    {
        api.NewStart(server: ApiFixture.DeadAddress());
        new FileSaver(Connector.GlobalPath).SaveToFile(new ConnectionSettingsModel("127.0.0.1", api.Server.Port.ToString()));
        var connector = Connector.getInstance(Connector.TypeOfConnector.Global, null);
        connector.Connect();
        Assert.True(connector.IsConnected);
    }
}
