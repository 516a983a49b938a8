using Snitch.Api.Request.Classes;

namespace Snitch.Api.Request.Interfaces
{
    /// <summary>
    /// Отправка заявки в поддержку.
    /// </summary>
    public interface IRequestSender
    {
        RequestResponseModel Send(MobileRequestSendModel request);
    }
}
