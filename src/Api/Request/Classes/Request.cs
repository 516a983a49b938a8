/*
 * Data shapes for support requests and their replies. CRMRequestSender serializes
 * MobileRequestSendModel as the request body and parses the reply into RequestResponseModel.
 */
using System;
using System.Collections.Generic;
using Snitch.Api.User.Models;

namespace Snitch.Api.Request.Classes
{
    public class Request 
    {
        public int CompId { get; set; }

        public string RequestText { get; set; }

        public Screenshot Screenshot { get; set; }
        
        public Person User { get; set; }
    }

    public class RequestResponse
    {
        public string Presentation { get; set; }
        
        public string PersonGuid { get; set; }
    }

    [Serializable]
    public class RequestResponseModel
    {
        public int PersonId { get; set; }

        public int RequestId { get; set; }

        public bool Ok { get; set; }

        /// <summary>
        /// Null when the reply JSON has no Message key.
        /// </summary>
        public List<string> Message { get; set; }
    }

    [Serializable]
    public class MobileRequestSendModel
    {
        public string Text { get; set; }

        /// <summary>
        /// With default System.Text.Json options, the JSON key keeps this lowercase spelling,
        /// mobilePersonModel.
        /// </summary>
        public MobilePersonModel mobilePersonModel { get; set; }
    }
}
