/*
 * Sends a mobile support request as JSON to the server's /api/Request/Add endpoint, authenticated
 * with the connector's token, and returns the parsed reply.
 */
using System.IO;
using System.Net;
using System.Security.Authentication;
using System.Text.Json;
using Snitch.Api.Request.Interfaces;
using Snitch.Api.User;

namespace Snitch.Api.Request.Classes
{
    public class CRMRequestSender : IRequestSender
    {
        /// <summary>
        /// Supplies the host, port and token used by every Send.
        /// </summary>
        private Connector _connector;


        public CRMRequestSender(Connector connector)
        {
            _connector = connector;
        }

        /// <summary>
        /// Disposing the StreamWriter writes and closes the body, which must happen before
        /// GetResponse is called. Network failures and error statuses, which GetResponse raises as
        /// WebException, reach the caller. Only a reply that is not valid RequestResponseModel JSON
        /// is swallowed, and that returns null.
        /// </summary>
        public RequestResponseModel Send(MobileRequestSendModel request)
        {
            RequestResponseModel requestResponse = null;

            string currentRequest = JsonSerializer.Serialize(request);
                
            var httpWebRequest = (HttpWebRequest)WebRequest.Create($"https://{_connector.ConnectionSettingsModel.Ipadress}:{_connector.ConnectionSettingsModel.Port}/api/Request/Add");
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json";

            // A fresh container on each call, so no cookies carry over between requests.
            var cookies = new CookieContainer();
            httpWebRequest.CookieContainer = cookies;
            httpWebRequest.Headers.Add("Authorization", _connector.Token);

            using (var streamWriter = httpWebRequest.GetRequestStream())
            {
                using (StreamWriter sr = new StreamWriter(streamWriter))
                {
                    sr.Write(currentRequest);
                }
            }

            using (var httpResponse = httpWebRequest.GetResponse())
            {
                using (var stream = httpResponse.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        var result = sr.ReadToEnd();
                        try
                        {
                            requestResponse = JsonSerializer.Deserialize<RequestResponseModel>(result);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            return requestResponse;
        }
    }
}
