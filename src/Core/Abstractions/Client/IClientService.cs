namespace Snitch.Core.Abstractions.Client
{
    /// <summary>
    /// Внешний клиентский сервис
    /// </summary>
    public interface IClientService
    {
    }
}
