/*
 * Plain holders describing one outgoing HTTP call: a target connection plus API path, a Shifrovka
 * flag, and either a typed payload with cookie settings or a multipart form.
 */
using Snitch.Client.Service;
using System.Net;
using System.Net.Http;

namespace Snitch.Api.Http
{
    public class ApiRequest<T>
    {
        public T Request { get; set; }
        public string ContentType { get; set; } = @"application/json";

        public bool CookieEnbled { get; set; } = true;
        /// <summary>
        /// Each instance starts with its own new, empty cookie container unless the caller assigns
        /// one.
        /// </summary>
        public CookieContainer Cookie { get; set; } = new CookieContainer();

        public bool Shifrovka { get; set; } = false;

        public ConnectionInfoModel Address { get; set; }
        public string ApiPath { get; set; }

        public string CookieUrl { get; set; }
    }

    public class ApiRequest
    {
        public bool Shifrovka { get; set; } = false;

        public MultipartFormDataContent Form { get; set; }

        public ConnectionInfoModel Address { get; set; }
        public string ApiPath { get; set; }
    }
}
