namespace Snitch.Client.Options;

/// <summary>
/// Порт локального сервера воркера, общий для всех пользователей машины.
/// </summary>
[Serializable]
public class LocalConnectOptions
{
    public int WorkerLocalServerPort { get; set; }

    public static LocalConnectOptions GetDefault(int workerLocalServerPort)
    {
        return new LocalConnectOptions() { WorkerLocalServerPort = workerLocalServerPort };
    }
}
