/*
 * Holds the server's reply to register, authenticate and refresh-token calls, which
 * System.Text.Json reads with case-insensitive names. Connector keeps Token as the session token
 * and checks Id, where 0 sends Connect on to registration.
 */
using Newtonsoft.Json;
using Snitch.Client.Service;
using System;
using System.Text.Json.Serialization;

namespace Snitch.Api.User.Models
{
    [Serializable]
    public class AuthenticateResponse
    {
        public long Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Patronymic { get; set; }
        public string Username { get; set; }
        public string Token { get; set; }
        
        public int OrgId { get; set; }
        public int PersonId { get; set; }
        
        public int ClientId { get; set; }
        
        public int CompId { get; set; }
        public string LocalAPIConnectionSettings { get; set; }
        public MobileResponseModel? MobileResponseModel { get; set; }
    }
}
