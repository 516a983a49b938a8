/*
 * Declares one step: PrepareSend takes a WebTruck and readies it for sending.
 */
using Snitch.Core.Web;

namespace Snitch.Core.Abstractions.Server;

public interface IPacketSender
{
    Task PrepareSend(WebTruck truck);
}
