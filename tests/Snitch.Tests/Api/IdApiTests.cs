using Snitch.Api.IdApi;
using Xunit;

namespace Snitch.Tests.Api;

[Collection("Api")]
public class IdApiTests(ApiFixture api)
{
    [Fact]
    public async Task PublicIdIsTheServersIdForThisDeviceAndCheckTellsKnownFromUnknown()
    {
        api.NewStart();
        var guid = Guid.NewGuid();
        var response = await IdApiManager.GetPublicId(api.Address, guid);
        Assert.Equal((api.Server.Data.PublicIds[UniqueId.GetMyUniqueId()], guid), (response.PublicId, response.Guid));

        Assert.True((await IdApiManager.CheckPublicId(response.PublicId)).Value);
        Assert.False((await IdApiManager.CheckPublicId(1)).Value);
    }

    [Fact]
    public async Task WithTheServerDownCheckPublicIdFailsAfterItsFiveTries()
    {
        var down = ApiFixture.DeadAddress();
        api.NewStart(server: down);
        Assert.False((await IdApiManager.GetPublicId(down, Guid.NewGuid(), "device")).IsSuccess);
        var started = DateTime.Now;
        Assert.False((await IdApiManager.CheckPublicId(1)).IsSuccess);
        Assert.True(DateTime.Now - started > TimeSpan.FromSeconds(4));
    }
}
