using Snitch.Core.Models;

namespace Snitch.Core.Abstractions.Interface
{
    /// <summary>
    /// Inherited by IWorkerService, and every message is tied to a session by its Guid.
    /// </summary>
    public interface IMessageSender
    {
        /// <summary>
        /// Процедура отправки сообщения
        /// </summary>
        /// <param name="message">Сообщение для передачи</param>
        Task SendMessage(Message message, Guid GuidSession);
    }
}
