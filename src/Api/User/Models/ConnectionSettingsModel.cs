using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using Snitch.Core.Abstractions.Interface;
using Snitch.Core.Utilities;

namespace Snitch.Api.User.Models;

public class ConnectionSettingsModel : ISaveToFileAble, IReadFromFileAble
    {
        [JsonIgnore] public const string FileNameToSave = @"\ConnectionSettings.json";

        public string Ipadress { get; set; }

        public string Port { get; set; }

        /// <summary>
        /// Both constructors set FileName because it is excluded from JSON and would otherwise stay
        /// null.
        /// </summary>
        public ConnectionSettingsModel(string ipadress, string port)
        {
            Ipadress = ipadress;
            Port = port;
            FileName = FileNameToSave;
        }

        public ConnectionSettingsModel()
        {
            FileName = FileNameToSave;
        }

        [JsonIgnore] public string FileName { get; set; }

        /// <summary>
        /// Posts to the same GetCRMConfiguration endpoint that CRMConfiguration uses, decrypts the
        /// reply and parses it as this type. With default options, only keys named Ipadress and
        /// Port fill it, and other keys are skipped. Any failure returns null, whether in the
        /// connection, the HTTP status, decryption or JSON, so null means nothing was obtained.
        /// </summary>
        public static ConnectionSettingsModel GetLocalApiConnectionSettings(Connector connector)
        {
            ConnectionSettingsModel connectionSettingsModel = null;

            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create($"https://{connector.ConnectionSettingsModel.Ipadress}:{connector.ConnectionSettingsModel.Port}/api/Org/GetCRMConfiguration");
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";

                httpWebRequest.Headers.Add("Authorization", connector.Token);

                using (var streamWriter = httpWebRequest.GetRequestStream())
                {
                    using (var httpResponse = httpWebRequest.GetResponse())
                    {
                        using (var stream = httpResponse.GetResponseStream())
                        {
                            using (StreamReader sr = new StreamReader(stream))
                            {
                                connectionSettingsModel = JsonSerializer.Deserialize<ConnectionSettingsModel>(Encryptor.DeShifrovka(sr.ReadToEnd(), "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 2, "IV_PLACEHOLDER16", 256));
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return connectionSettingsModel;
        }
    }
