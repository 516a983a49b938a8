using Servers;
using Snitch.Api.Request.Classes;
using Snitch.Api.SendMessage;
using Snitch.Api.SendMessage.Models;
using Snitch.Api.User;
using Snitch.Api.User.Models;
using Xunit;

namespace Snitch.Tests.Api;

[Collection("Api")]
public class RequestTests(ApiFixture api)
{
    [Fact]
    public void CrmConfigurationComesFromTheServerElseFromItsSavedFile()
    {
        api.NewStart();
        var connector = Connector.getInstance(Connector.TypeOfConnector.Global, null);
        connector.Connect();
        var crm = CRMConfiguration.GetInstance(connector, Connector.GlobalPath);
        Assert.Equal($"https://127.0.0.1:{api.Server.Port}/crm/{connector.AuthenticateResponse.OrgId}", crm.ConnectionString);

        api.NewStart(keepFiles: true);
        var saved = CRMConfiguration.GetInstance(Connector.getInstance(Connector.TypeOfConnector.Global, ApiFixture.DeadAddress()), Connector.GlobalPath);
        Assert.NotSame(crm, saved);
        Assert.Equal((crm.ConnectionString, crm.Username, crm.Password), (saved.ConnectionString, saved.Username, saved.Password));
    }

    [Fact]
    public void SupportRequestAndMessageReachTheServer()
    {
        api.NewStart();
        var connector = Connector.getInstance(Connector.TypeOfConnector.Global, null);
        connector.Connect();

        var response = new CRMRequestSender(connector).Send(new MobileRequestSendModel { Text = "The printer is down", mobilePersonModel = new MobilePersonModel { Name = "Anna" } });
        Assert.True(response.Ok);
        Assert.Equal(new ApiServer.SupportRequest(response.PersonId, response.RequestId, "The printer is down"), api.Server.Data.Requests.Last());

        new MessageSender(connector).SendMessage(new CompMessageModel { CompId = 7, K1 = "disk", K2 = "full", Date = DateTime.Now });
        Assert.Equal(("disk", "full"), (api.Server.Data.Messages.Last().K1, api.Server.Data.Messages.Last().K2));
    }
}
