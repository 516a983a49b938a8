/*
 * Plain data holders: a chat message with its sender and sequence number, a person's contact
 * details, and a technical support request that joins a person, the request text and a CompInfo.
 */
using Snitch.Api.SysSupData.CompInfo;
using System.Text.Json;

namespace Snitch.Core.Models
{
    public class Message
    {
        public string  Sender { get; set; }
        public string MessageText { get; set; }
        public bool IsMeSender { get; set; }
        public int Sequence { get; set; }
        public Message()
        {

        }
    }

    public class Person
    {
        public string Name { get; set; }
        public string Surename { get; set; }
        public string Patronymic { get; set; }
        public string Organization { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public Person()
        {
            
        }
    }

    public class TechnicalSupportRequest
    {
        public Person Person { get; set; }
        public string RequestText { get; set; }
        public CompInfo CompInfo { get; set; }
        public TechnicalSupportRequest()
        {

        }
    }
}
