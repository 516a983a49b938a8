namespace Snitch.Client.Options;

/// <summary>
/// Настройки клиента: хранятся в защищённом файле ConfigMaster и передаются в PublicIdResponse.
/// </summary>
[Serializable]
public class ClientOptions
{
    public ClientOptions()
    {
    }

    public static ClientOptions GetDefault()
    {
        return new ClientOptions();
    }

    /// <summary>
    /// Fills what is missing with the defaults; null gives the default options.
    /// </summary>
    public static ClientOptions CheckDefault(ClientOptions options)
    {
        return options ?? GetDefault();
    }
}
