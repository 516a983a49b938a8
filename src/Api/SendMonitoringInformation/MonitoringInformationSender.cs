using System.IO;
using System.Net;
using System.Text.Json;
using LanteTia.Interfaces;
using LanteTia.Models;
using Snitch.Api.User;

namespace Snitch.Api.SendMonitoringInformation
{
    /// <summary>
    /// Posts a LanteTia task's result to the API server with the connector's token.
    /// </summary>
    public class MonitoringInformationSender : IMonitoringInformationSender
    {
        private Connector _connector;

        public void Send(MonitoringInformationModel monitoringInformationModel)
        {
            string monitoringInformationJson = JsonSerializer.Serialize(monitoringInformationModel);

            var httpWebRequest = (HttpWebRequest)WebRequest.Create($"https://{_connector.ConnectionSettingsModel.Ipadress}:{_connector.ConnectionSettingsModel.Port}/api/Comp/SendMonitoringInformation");
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json";

            var cookies = new CookieContainer();
            httpWebRequest.CookieContainer = cookies;
            httpWebRequest.Headers.Add("Authorization", _connector.Token);

            using (var streamWriter = httpWebRequest.GetRequestStream())
            {
                using (StreamWriter sr = new StreamWriter(streamWriter))
                {
                    sr.Write(monitoringInformationJson);
                }
            }

            using (var httpResponse = httpWebRequest.GetResponse())
            {
                using (var stream = httpResponse.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        sr.ReadToEnd();
                    }
                }
            }
        }

        public MonitoringInformationSender(Connector connector)
        {
            _connector = connector;
        }
    }
}
