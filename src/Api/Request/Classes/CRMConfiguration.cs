/*
 * Loads the CRM connection settings once and caches them in a static instance. GetInstance asks
 * the server first, and the server's reply body is decrypted before it is parsed as JSON. If that
 * yields null it falls back to the saved file, then writes whatever it obtained back to that file
 * so the fallback stays current.
 */
using System.IO;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using Snitch.Api.User;
using Snitch.Api.User.Models;
using Snitch.Core.Abstractions.Interface;
using Snitch.Core.Utilities;

namespace Snitch.Api.Request.Classes;

public class CRMConfiguration : ISaveToFileAble, IReadFromFileAble
{
    /// <summary>
    /// Guards the first load so that concurrent first callers do not fetch and save twice.
    /// </summary>
    private static readonly object syncRoot = new object();
    private static CRMConfiguration _instance;
    [JsonIgnore] public const string FileNameToSave = @"\CRMConfiguration.json";

    public string ConnectionString { get; set; }

    public string Username { get; set; }

    public string Password { get; set; }

    public bool SameNetwork { get; set; }

    public string LocalConnectionString { get; set; }

    [JsonIgnore] public string FileName { get; set; }

    public CRMConfiguration()
    {
        FileName = FileNameToSave;
    }

    private static CRMConfiguration GetFromDaldanex(Connector connector)
    {
        CRMConfiguration crmConfiguration = null;

        try
        {
            var connectionUrl = $"https://{connector.ConnectionSettingsModel.Ipadress}:{connector.ConnectionSettingsModel.Port}/api/Org/GetCRMConfiguration";
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(connectionUrl);
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Headers.Add("Authorization", connector.Token);

            using var streamWriter = httpWebRequest.GetRequestStream();
            using var httpResponse = httpWebRequest.GetResponse();
            using var stream = httpResponse.GetResponseStream();
            using StreamReader sr = new StreamReader(stream);
            var currentConfigJson = Encryptor.DeShifrovka(sr.ReadToEnd(), "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 2, "IV_PLACEHOLDER16", 256);
            crmConfiguration = JsonSerializer.Deserialize<CRMConfiguration>(currentConfigJson);
        }
        catch
        {
        }

        return crmConfiguration;
    }

    private static CRMConfiguration GetFromFile(string path)
    {
        FileReader<CRMConfiguration> fileReader = new FileReader<CRMConfiguration>(path);
        return fileReader.ReadFromFile(FileNameToSave);
    }

    /// <summary>
    /// Double-checked locking: the outer test skips the lock once an instance exists. The connector
    /// and path matter only until the first successful load. If both sources yield null, nothing is
    /// cached and the next call tries both again.
    /// </summary>
    public static CRMConfiguration GetInstance(Connector connector, string path)
    {
        if (_instance == null)
        {
            lock (syncRoot)
            {
                if (_instance == null) _instance = GetFromDaldanex(connector);

                if (_instance == null) _instance = GetFromFile(path);

                if (_instance != null)
                {
                    _instance.FileName = FileNameToSave;
                    ISaver fileSaver = new FileSaver(path);
                    fileSaver.SaveToFile(_instance);
                }
            }
        }

        return _instance;
    }
}
