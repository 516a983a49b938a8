using System.IO;
using System.Net;
using System.Text.Json;
using Snitch.Client.Service;
using Snitch.Core;

namespace Snitch.Api.Http
{
    /// <summary>
    /// Sends one JSON POST to https://{IP}:{Port}{apiPath} and reads the JSON reply. Synchronous;
    /// any failure (no connection, an error status, an unreadable reply) is a failed Result.
    /// </summary>
    public static class HttpApiSender
    {
        public static Result<TResp> SendHttpPostRequest<TReq, TResp>(ConnectionInfoModel address, TReq request, string apiPath)
        {
            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create($"https://{address.IP}:{address.Port}{apiPath}");
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";

                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(JsonSerializer.Serialize(request));
                }

                using (var httpResponse = httpWebRequest.GetResponse())
                using (var stream = httpResponse.GetResponseStream())
                using (var reader = new StreamReader(stream))
                {
                    var response = JsonSerializer.Deserialize<TResp>(reader.ReadToEnd(),
                        new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    return Result.Ok(response);
                }
            }
            catch (Exception ex)
            {
                return new Result<TResp>(false, default, ex.Message, ex);
            }
        }
    }
}
