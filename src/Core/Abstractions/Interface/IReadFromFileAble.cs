namespace Snitch.Core.Abstractions.Interface
{
    /// <summary>
    /// Интерфейс сущности/модели способной читаться из файла
    /// </summary>
    public interface IReadFromFileAble
    {
        /// <summary>
        /// Same signature as ISaveToFileAble.FileName, so a type implementing both has one shared
        /// property.
        /// </summary>
        string FileName { get; set; }
    }
    /// <summary>
    /// Интерфейс сервиса, способного читать  файла сущность/модель
    /// </summary>
    public interface IReader<T> where T : IReadFromFileAble
    {
        /// <summary>
        /// Процедура чтения из файла
        /// </summary>
        /// <param name="filename">Имя файла</param>
        /// <returns> Результат</returns>
        T ReadFromFile(string filename);
    }
}
