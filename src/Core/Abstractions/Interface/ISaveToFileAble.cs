namespace Snitch.Core.Abstractions.Interface
{
    /// <summary>
    /// Интерфейс сущности/модели способной сохраняться в файл
    /// </summary>
    public interface ISaveToFileAble
    {
        /// <summary>
        /// ISaver takes the interface instead of a generic type, so one saver accepts any
        /// ISaveToFileAble.
        /// </summary>
        string FileName { get; set; }
    }

    /// <summary>
    /// Интерфейс сервиса, способного сохранять в  файл сущность/модель
    /// </summary>
    public interface ISaver
    {
        /// <summary>
        /// Процедура сохранения в файл сущности/модели
        /// </summary>
        /// <param name="saveToFileAble"> Сущность от интерфейса ISaveToFileAble, которую надо сохранить</param>
        void SaveToFile(ISaveToFileAble saveToFileAble);
    }
}
