/*
 * Hands out the client info and two web clients, one of them for UDP. Its name matches
 * System.IServiceProvider, so a file that imports both namespaces must qualify it.
 */
using Snitch.Client;
using Snitch.Core.Abstractions.Server;
using Snitch.Core.Web;

namespace Snitch.Core.Abstractions.Client
{
    /// <summary>
    /// Поставщик перепиской фабрики ClientInfo
    /// </summary>
    public interface IServiceProvider
    {
        ClientInfo GetClientInfo();
        IWebClientAsync GetWebClient();
        IWebClientAsync GetUdpWebClient();
    }
}
