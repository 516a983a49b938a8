/*
 * Declares KickSleepyAss, which takes a client's metadata token.
 */
using Snitch.Server.MetaData;

namespace Snitch.Core.Abstractions.Server;

public interface IClientsControl
{
    void KickSleepyAss(IClientMetaData token);
}
