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
        var first = await IdApiManager.GetPublicId(api.Address, Guid.NewGuid());
        var guid = Guid.NewGuid();
        var again = await IdApiManager.GetPublicId(api.Address, guid);
        Assert.Equal((first.PublicId, guid), (again.PublicId, again.Guid));

        Assert.True((await IdApiManager.CheckPublicId(first.PublicId)).Value);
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
