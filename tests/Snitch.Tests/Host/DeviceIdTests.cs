using Snitch.Api.IdApi;
using Xunit;

namespace Snitch.Tests.Host;

public class DeviceIdTests : HostTest
{
    [Fact]
    public void UniqueIdIsStableAndFollowsTheHardware()
    {
        var id = UniqueId.GetMyUniqueId();
        Assert.Equal(id, UniqueId.GetMyUniqueId());

        var disks = Path.Combine(HostDir, "wmi", "Win32_DiskDrive.json");
        File.WriteAllText(disks, File.ReadAllText(disks).Replace("S3Z1NB0K123456A", "S3Z1NB0K654321B"));

        Assert.NotEqual(id, UniqueId.GetMyUniqueId());
    }
}
