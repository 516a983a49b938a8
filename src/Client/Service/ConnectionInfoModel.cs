namespace Snitch.Client.Service;

/// <summary>
/// Адрес сервера: IP и порт.
/// </summary>
[Serializable]
public class ConnectionInfoModel
{
    public string IP { get; set; }
    public int Port { get; set; }
}
