namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// Members after NoPermission take the next value by position: NotWhitelisted is 1 and
    /// OldVersion is 5. Inserting a member shifts every implicit value after it.
    /// </summary>
    public enum RejectReason
    {
        /// <summary>
        /// 0 is also the default, so an unset reason reads as NoPermission.
        /// </summary>
        NoPermission = 0,
        NotWhitelisted, //Нет в белом списке
        UserRejected, //Пользователь отказал в доступе
        WrongPass, //Неправильный пароль
        ProgramError, //Ошибка в программе
        OldVersion, //Старая версия клиента
        TimeOut = 5,
    }
}
