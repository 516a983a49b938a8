using System.Net;
using Servers;
using Snitch.Api.User;
using Snitch.Api.User.Models;
using Snitch.Client.Service;
using Xunit;

namespace Snitch.Tests.Api;

[Collection("Api")]
public class CompSyncTests(ApiFixture api)
{
    [Fact]
    public void GlobalSendsVersionsLocalTheInventoryAndTheIdsAreKept()
    {
        api.NewStart();
        var global = Connector.getInstance(Connector.TypeOfConnector.Global, null);
        global.Connect();
        var sync = CompSync.getInstance(global);
        var restored = true;
        sync.Sync(ref restored, false);

        Assert.False(restored);
        var comp = api.Server.Data.Comps[global._compModel.CompId];
        Assert.Equal("1.0.0.0", comp.ServiceVersion);
        Assert.Equal("", comp.Processor);
        var saved = new FileReader<CompModel>(Connector.GlobalPath).ReadFromFile(CompModel.FileNameToSave);
        Assert.Equal((comp.OrgId, comp.ClientId, comp.CompId, comp.PublicId), (saved.OrgId, saved.ClientId, saved.CompId, saved.PublicId));

        var local = Connector.getInstance(Connector.TypeOfConnector.Local, null, global);
        Assert.Equal(api.Server.Port.ToString(), local.ConnectionSettingsModel.Port);
        local.Connect();
        CompSync.getInstance(local).Sync(ref restored, false);
        Assert.Equal(comp.CompId, local._compModel.CompId);
        Assert.NotEmpty(api.Server.Data.Comps[comp.CompId].Processor);

        sync.EndSession();
        Assert.Equal("/api/Comp/EndSession", api.Server.Paths.Last());
    }

    [Fact]
    public async Task LvucAndGlobalEachSyncThroughTheirOwnConnector()
    {
        await using var server = new ApiServer("127.0.0.1", 0, ApiFixture.Certificate);
        var address = new ConnectionInfoModel { IP = "127.0.0.1", Port = server.Port };
        api.NewStart(server: address);
        var lvuc = Connector.getInstance(Connector.TypeOfConnector.LVUC, address);
        lvuc.Connect();
        var restored = false;
        CompSync.getInstance(lvuc, false, false).Sync(ref restored, false);

        var global = Connector.getInstance(Connector.TypeOfConnector.Global, null);
        Assert.Equal(Connector.TypeOfConnector.Global, global.Type);
        global.Connect();
        CompSync.getInstance(global).Sync(ref restored, false);
        Assert.Equal(server.Data.Comps[global._compModel.CompId].PublicId, global._compModel.PublicId);
    }

    [Fact]
    public void IdsAreRestoredWhenTheComputerComesBackWithoutThem()
    {
        api.NewStart();
        var connector = Connector.getInstance(Connector.TypeOfConnector.Global, null);
        connector.Connect();
        var restored = false;
        CompSync.getInstance(connector).Sync(ref restored, false);
        var compId = connector._compModel.CompId;

        File.Delete(Connector.GlobalPath + CompModel.FileNameToSave);
        api.NewStart(keepFiles: true);
        connector = Connector.getInstance(Connector.TypeOfConnector.Global, null);
        connector.Connect();
        CompSync.getInstance(connector).Sync(ref restored, false);
        Assert.True(restored);
        Assert.Equal(compId, connector._compModel.CompId);
    }

    [Fact]
    public void BadTokenIsRefused()
    {
        api.NewStart();
        var connector = Connector.getInstance(Connector.TypeOfConnector.Global, null);
        connector.Connect();
        connector.Token = "bad";
        var restored = false;
        var refused = Assert.Throws<WebException>(() => CompSync.getInstance(connector).Sync(ref restored, false));
        Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);
    }
}
