/*
 * Payload that MessageSender serializes: a computer id, K1, K2 and a timestamp.
 */
using System;

namespace Snitch.Api.SendMessage.Models
{
    public class CompMessageModel
    {
        public int CompId { get; set; }
        public string K1 { get; set; }

        public string K2 { get; set; }

        public DateTime Date { get; set; }
    }
}
