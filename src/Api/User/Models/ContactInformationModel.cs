/*
 * One person's contact entry: a type label, a value and the owner id.
 */
using System;

namespace Snitch.Api.User.Models
{
    [Serializable]
    public class ContactInformationModel
    {
        public string Type { get; set; }
        public string Value { get; set; }

        public int PersonId { get; set; }
    }
}
