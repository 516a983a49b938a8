/*
 * Reply saying whether an update is needed, with a list of file ids.
 */
namespace Snitch.Api.User.Models;

public class CheckVersionResponse
{
    public bool NeedUpdate { get; set; }
    public int[] IdsFiles { get; set; }
}
