using System;
using System.Collections.Generic;

namespace Snitch.Core.NFile
{
    /// <summary>
    /// Один файл или папка транзакции со своими пакетами
    /// </summary>
    [Serializable]
    public class FileBag
    {
        public Guid FileGuid { get; set; }
        public string DestinationPath { get; set; }
        /// <summary>
        /// Получатель спрашивает, куда сохранить файл
        /// </summary>
        public bool AskWhere { get; set; }
        public bool Directory { get; set; }
        public string FileName { get; set; }
        public List<FilePack> FilePackList { get; set; } = new List<FilePack>();
        /// <summary>
        /// Последний пакет транзакции
        /// </summary>
        public bool EndTransaction { get; set; }
    }
}
