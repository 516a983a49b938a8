/*
 * Posts a CompMessageModel as JSON to the server's /api/Comp/SendMessage endpoint, authenticated
 * with the connector's token; the reply body is read and discarded.
 */
using System.IO;
using System.Net;
using System.Text.Json;
using Snitch.Api.SendMessage.Models;
using Snitch.Api.User;

namespace Snitch.Api.SendMessage
{
    public class MessageSender
    {
        private Connector _connector;

        /// <summary>
        /// Disposing the StreamWriter closes the request body before GetResponse sends it. Nothing
        /// is caught, so serialization, connection and error-status failures all reach the caller
        /// as exceptions, and a normal return means the server answered with a non-error status.
        /// </summary>
        public void SendMessage(CompMessageModel compMessageModel)
        {
            string messageJson = JsonSerializer.Serialize(compMessageModel);

            var httpWebRequest = (HttpWebRequest)WebRequest.Create($"https://{_connector.ConnectionSettingsModel.Ipadress}:{_connector.ConnectionSettingsModel.Port}/api/Comp/SendMessage");
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json";

            var cookies = new CookieContainer();
            httpWebRequest.CookieContainer = cookies;
            httpWebRequest.Headers.Add("Authorization", _connector.Token);

            using (var streamWriter = httpWebRequest.GetRequestStream())
            {
                using (StreamWriter sr = new StreamWriter(streamWriter))
                {
                    sr.Write(messageJson);
                }
            }

            using (var httpResponse = httpWebRequest.GetResponse())
            {
                using (var stream = httpResponse.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        // The stream is read to its end before disposal to complete the exchange;
                        // the content is not used.
                        sr.ReadToEnd();
                    }
                }
            }
        }

        public MessageSender(Connector connector)
        {
            _connector = connector;
        }
    }
}
