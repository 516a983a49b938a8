/*
 * Lets socket handlers request a client socket close, passing the operation's
 * SocketAsyncEventArgs.
 */
using System.Net.Sockets;

namespace Snitch.Core.Abstractions.Server;

public interface ISocketControl
{
    void CloseClientSocketWithCheck(SocketAsyncEventArgs e);
}
