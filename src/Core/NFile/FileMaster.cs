/*
 * Sends and receives files as fixed-size chunks. On the sending side, GetFileList flattens paths
 * into PathPackets, and PackagingFiles or PackagingObject turn them into FileBags whose FilePacks
 * GetPackets cuts from a memory stream. GetTransactionInfo then summarizes each bag's pack count.
 * On the receiving side, an instance built from those FileBagInfos records each arriving pack in
 * HandlingPacket. CheckFilePackets returns the missing orders until a bag is complete, then
 * assembles the bag and writes the file on a background task that reports to the IFinishMaster.
 * Received packs collect in one shared list under a lock, so a bag's packs must be complete and
 * checked before the next bag's packs come in; static helpers also copy, list and delete directory
 * trees and read or write files through Dilettante.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Snitch.Core.Abstractions.Server;
using Snitch.Core.Models;
using Snitch.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Snitch.Core.NFile
{
    /// <summary>
    /// обработчик файлов
    /// </summary>
    public class FileMaster
    {
        /// <summary>
        /// Количество байтов предназначенных для файла
        /// </summary>
        private const int byteCount = 1000;

        /// <summary>
        /// Основной поток записи, Для хранения файла
        /// </summary>
        private MemoryStream memStream;

        /// <summary>
        /// ИД транзакции
        /// </summary>
        public Guid TransactionGuid;

        /// <summary>
        /// Путь для загрузки фалов
        /// </summary>
        private string DownloadDirectory { get; set; }

        /// <summary>
        /// Потребитель, нужен для того чтобы какждый FileMaster был в своем Потоке
        /// </summary>
        private IFinishMaster Customer { get; set; }
        /// <summary>
        /// Serializes HandlingPacket and CheckFilePackets, the two methods that change
        /// FileBagAssemblyInfos and CurrentFilePacks.
        /// </summary>
        private object Lock = new object();

        /// <summary>
        /// Builds one FileBagAssemblyInfo per incoming bag, each expecting orders 0 to
        /// PacksCount-1, and creates the download folder when it doesn't exist.
        /// </summary>
        public FileMaster(string path, Guid transactionGuid, IFinishMaster customer, FileBagInfo[] fileBagInfos)
        {
            DownloadDirectory = path;

            TransactionGuid = transactionGuid;

            Customer = customer;

            FileBagAssemblyInfos = FileBagAssemblyInfo.GetMass(fileBagInfos);

            CurrentFilePacks = new List<FilePack>();

            if (!Directory.Exists(DownloadDirectory))
            {
                Directory.CreateDirectory(DownloadDirectory);
            }
        }

        /// <summary>
        /// Depth-first list of every subdirectory below path, excluding path itself; each level's
        /// direct children come before their descendants, so A containing B and C, with D inside B,
        /// gives B, C, D.
        /// </summary>
        public static List<string> GetAllDirectories(string path)
        {
            var result = new List<string>();
            var firstDirectories = Directory.GetDirectories(path);
            result.AddRange(firstDirectories);
            foreach (var item in firstDirectories)
            {
                result.AddRange(GetAllDirectories(item));
            }
            return result;
        }

        /// <summary>
        /// Files directly in path come first, then the files of each subdirectory in the order
        /// GetAllDirectories returns them.
        /// </summary>
        public static List<string> GetAllFile(string path)
        {
            var result = new List<string>();
            var firstFiles = Directory.GetFiles(path);
            result.AddRange(firstFiles);
            var dr = GetAllDirectories(path);
            foreach (var item in dr)
            {
                result.AddRange(Directory.GetFiles(item));
            }
            return result;
        }

        /// <summary>
        /// Empties path by deleting every file and then every top-level subdirectory with its
        /// contents, but keeps path itself; any exception becomes a Fail result carrying its
        /// message.
        /// </summary>
        public static Result DelAll(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    return Result.Fail("From Папки не существует");
                }
                var files = GetAllFile(path);
                foreach (var item in files)
                {
                    File.Delete(item);
                }
                var dirs = Directory.GetDirectories(path);
                foreach (var dir in dirs)
                {
                    Directory.Delete(dir, true);
                }
                return Result.Ok();
            }
            catch (Exception ex)
            {
                return Result.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Скопирует папку FromPath в ToPath
        /// </summary>
        /// <param name="FromPath">Путь до папки</param>
        /// <param name="ToPath">Путь куда нужно скопировать</param>
        /// <returns></returns>
        public static Result CopyDirecroty(string FromPath, string ToPath)
        {
            if (!Directory.Exists(FromPath))
            {
                return Result.Fail("From Папки не существует");
            }
            try
            {
                var dir = new DirectoryInfo(FromPath);
                // The copy goes under ToPath with the source folder's own name: C:\x\data copied
                // to D:\backup yields D:\backup\data, which CopyCarefully then fills.
                var dirOut = ToPath + "\\" + dir.Name;
                Directory.CreateDirectory(dirOut);
                return CopyCarefully(FromPath, dirOut);
            }
            catch (Exception ex)
            {
                return Result.Fail(ex.Message);
            }
        }

        /// <summary>
        /// копирует файлы, и создает для них папки в назначении
        /// </summary>
        /// <param name="FromPath"> Папка которую нужно скопировать</param>
        /// <param name="ToPath">папка назначения</param>
        public static Result CopyCarefully(string FromPath, string ToPath)
        {
            try
            {
                //Создаем папку назначения
                if (!Directory.Exists(FromPath))
                {
                    return Result.Fail("From Папки не существует");
                }
                if (!Directory.Exists(ToPath))
                {
                    Directory.CreateDirectory(ToPath);
                }
                // Recreates the folder tree first, so each File.Copy below has its target
                // directory. Destinations come from replacing every occurrence of the FromPath
                // text with ToPath, so C:\src\a\b.txt copied from C:\src to D:\dst becomes
                // D:\dst\a\b.txt.
                var dra = GetAllDirectories(FromPath);
                //Создаем все папки для дальнейшего копирования файлов
                foreach (var item in dra)
                {
                    string PathDestination = item.Replace(FromPath, ToPath);
                    if (!Directory.Exists(PathDestination))
                    {

                        Directory.CreateDirectory(PathDestination);
                    }
                }

                // Копируем файлы из FromPath в ToPath
                foreach (var item in GetAllFile(FromPath))
                {
                    string PathDestination = item.Replace(FromPath, ToPath);
                    try
                    {
                        File.Copy(item, PathDestination, true);
                    }
                    catch
                    {
                        // On a first failure the copy waits byteCount milliseconds (1000) and
                        // tries once more; success breaks out, and a second failure stops the
                        // whole copy with a Fail holding the message and stack trace, leaving
                        // later files uncopied.
                        int t = 0;


                        while (t < 10)
                        {
                            System.Threading.Thread.Sleep(byteCount);
                            try
                            {
                                File.Copy(item, PathDestination, true);
                                break;
                            }
                            catch (Exception ex)
                            {
                                return Result.Fail("При копировании произошла ошибка: " + ex.Message + " StackTrace:" + ex.StackTrace);
                            }
                        }
                    }
                }
                return Result.Ok();
            }
            catch (Exception ex)
            {
                return Result.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Скопирует список файлов в папку
        /// </summary>
        /// <param name="FileList"> Мапуть которые нужно скопировать</param>
        /// <param name="ToPath">В какую папку копировать</param>
        public static Result CopyCarefully(string FromPath, List<string> FileList, string ToPath)
        {
            // Unlike the overload above, FromPath is not checked first: if it is missing,
            // GetAllDirectories throws and the catch returns Fail. All of FromPath's subfolders
            // are created, but only the files in FileList are copied, each mapped by the same text
            // replacement.
            try
            {
                //Создаем папку назначения
                if (!Directory.Exists(ToPath))
                {
                    Directory.CreateDirectory(ToPath);
                }
                var dra = GetAllDirectories(FromPath);
                //Создаем все папки для дальнейшего копирования файлов
                foreach (var item in dra)
                {
                    string PathDestination = item.Replace(FromPath, ToPath);
                    if (!Directory.Exists(PathDestination))
                    {

                        Directory.CreateDirectory(PathDestination);
                    }
                }

                // Копируем файлы из FromPath в ToPath
                foreach (var item in FileList)
                {
                    string PathDestination = item.Replace(FromPath, ToPath);
                    try
                    {
                        File.Copy(item, PathDestination, true);
                    }
                    catch
                    {
                        int t = 0;


                        while (t < 10)
                        {
                            System.Threading.Thread.Sleep(byteCount);
                            try
                            {
                                File.Copy(item, PathDestination, true);
                                break;
                            }
                            catch (Exception ex)
                            {
                                return Result.Fail("При копировании произошла ошибка: " + ex.Message + " StackTrace:" + ex.StackTrace);
                            }
                        }
                    }
                }
                return Result.Ok();
            }
            catch (Exception ex)
            {
                return Result.Fail(ex.Message);
            }
        }


        /// <summary>
        /// Flattens the given paths into PathPackets, each pairing a source path with a destination
        /// relative to the receiver. For a directory, every subdirectory comes first and every file
        /// after, each prefixed by the directory's own name: C:\data\docs holding a\b.txt gives
        /// destination docs\a\b.txt. The root directory itself gets no entry, a plain file gets
        /// just its name, and a path that exists as neither is skipped.
        /// </summary>
        public static PathPacket[] GetFileList(List<string> fileList)
        {
            var result = new List<PathPacket>();
            foreach (var item in fileList)
            {
                if (Directory.Exists(item))
                {
                    var dirInfo = new DirectoryInfo(item);
                    var allDir = GetAllDirectories(item);
                    foreach (var item2 in allDir)
                    {
                        var dirInfo2 = new DirectoryInfo(item2);
                        result.Add(new PathPacket(dirInfo2.FullName, dirInfo.Name + dirInfo2.FullName.Replace(dirInfo.FullName, ""), true));
                    }
                    var allFileFromDir = GetAllFile(item);
                    foreach (var item2 in allFileFromDir)
                    {
                        var fileInfo = new FileInfo(item2);
                        result.Add(new PathPacket(fileInfo.FullName, dirInfo.Name + fileInfo.FullName.Replace(dirInfo.FullName, ""), false));
                    }
                }
                if (File.Exists(item))
                {
                    var file = new FileInfo(item);
                    result.Add(new PathPacket(item, file.Name, false));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Makes one FileBag with a new FileGuid per PathPacket, in the given order. A file is read
        /// whole into memory and cut by GetPackets. A directory gets a single empty pack with order
        /// 0, so the receiver still has one pack to check. pathPackets must not be empty, since
        /// fileBags[^1] marks the last bag as ending the transaction, and MTU must be above zero
        /// for GetPackets.
        /// </summary>
        public static List<FileBag> PackagingFiles(PathPacket[] pathPackets, int MTU)
        {
            var fileBags = new List<FileBag>();

            foreach (var item in pathPackets)
            {
                var fileBag = new FileBag();
                fileBag.FileGuid = Guid.NewGuid();
                fileBag.DestinationPath = item.DestinationPath;
                fileBag.AskWhere = false;
                // The existence check and the Directory flag must agree; if neither branch runs,
                // the bag is still added but this method puts no packs in it.
                if (File.Exists(item.Path) && !item.Directory)
                {
                    fileBag.Directory = false;

                    using FileStream fstream = File.Open(item.Path, FileMode.Open, FileAccess.Read);
                    FileInfo file = new FileInfo(item.Path);
                    fileBag.FileName = file.Name;

                    byte[] fileBytes = new byte[fstream.Length];
                    fstream.Read(fileBytes, 0, (int)fstream.Length);
                    MemoryStream memoryStream = new MemoryStream();
                    memoryStream.Write(fileBytes, 0, fileBytes.Length);
                    // GetPackets rewinds the stream to 0 first, so the write above leaving the
                    // position at the end does no harm.
                    fileBag.FilePackList.AddRange(GetPackets(fileBag.FileGuid, memoryStream, MTU));
                }
                if (Directory.Exists(item.Path) && item.Directory)
                {
                    fileBag.Directory = true;
                    fileBag.FilePackList.Add(new FilePack(new byte[0], fileBag.FileGuid, 0));
                }

                fileBags.Add(fileBag);
            }
            fileBags[^1].EndTransaction = true;
            return fileBags;
        }

        /// <summary>
        /// На входе файл для отправки, на выходе пакет в который он упакован
        /// </summary>
        /// <param name="Object">Файл</param>
        public static List<FileBag> PackagingObject(object Object, string fileName, int MTU)
        {
            // Wraps one in-memory object as a single bag. AskWhere is set so the receiver asks
            // where to save it, and EndTransaction is set since this is the only bag.
            var fileBags = new List<FileBag>();
            var fileBag = new FileBag();
            fileBag.FileGuid = Guid.NewGuid();
            fileBag.AskWhere = true;
            fileBag.Directory = false;
            fileBag.FileName = fileName;
            MemoryStream memoryStream = new MemoryStream();
            // Types are matched by exact full name, so a subclass of MemoryStream or Bitmap falls
            // through; any other type leaves the stream empty and the bag gets no packs.
            if (Object.GetType().ToString() == "System.IO.MemoryStream")
            {
                memoryStream = (MemoryStream)Object;
            }
            else if (Object.GetType().ToString() == "System.Drawing.Bitmap")
            {
                Bitmap bitmap = (Bitmap)Object;
                // Copies the image at the same size and resolution and disposes the caller's
                // bitmap, so the object passed in cannot be used afterwards; the copy is saved in
                // BMP format.
                Bitmap bmp = new Bitmap(bitmap, bitmap.Width, bitmap.Height);
                bmp.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);
                System.Drawing.Graphics.FromImage(bmp).Dispose();
                bitmap.Dispose();
                bitmap = bmp;
                bitmap.Save(memoryStream, ImageFormat.Bmp);
            }
            else if (Object.GetType().ToString() == "System.String")
            {
                // UnicodeEncoding with default settings gives UTF-16 little-endian bytes, and
                // GetBytes adds no byte order mark.
                UnicodeEncoding uniencoding = new UnicodeEncoding();

                memoryStream = new MemoryStream(uniencoding.GetBytes((string)Object));
            }
            fileBag.FilePackList.AddRange(GetPackets(fileBag.FileGuid, memoryStream, MTU));
            fileBags.Add(fileBag);
            fileBags[^1].EndTransaction = true;
            return fileBags;
        }

        /// <summary>
        /// Генератор пакетов
        /// </summary>
        /// <param name="FileGuid">ИД файла</param>
        /// <param name="memStream">Разбираемый поток памяти</param>
        /// <param name="MTU">Максимальная единица передачи</param>
        /// <returns></returns>
        public static List<FilePack> GetPackets(Guid FileGuid, MemoryStream memStream, int MTU = byteCount)
        {
            // Cuts the stream into packs of exactly MTU bytes plus one shorter tail, with orders
            // counting up from 0. For 2500 bytes and MTU 1000, the loop takes bytes 0-999 and
            // 1000-1999 and stops at 2000 because 3000 exceeds 2500; the tail then makes pack 2 of
            // 500 bytes. 2000 bytes give just packs 0 and 1, and an empty stream gives none. MTU
            // must be above zero, or the loop never advances.
            List<FilePack> filePacks = new List<FilePack>();
            // Rewinds first, so a stream that was just written to is read from its beginning.
            memStream.Position = 0;
            int positionPack = 0;

            //тута собираем байти для пакеты с МТУ
            while (memStream.Position + MTU <= memStream.Length)
            {

                byte[] array = new byte[MTU];
                memStream.Read(array, 0, MTU);
                filePacks.Add(new FilePack(array, FileGuid, positionPack));
                positionPack++;
            }
            var position = memStream.Length - memStream.Position;
            if (position > 0)
            {
                byte[] array = new byte[position];
                memStream.Read(array, 0, (int)position);
                filePacks.Add(new FilePack(array, FileGuid, positionPack));

            }

            return filePacks;
        }

        #region обработчик вызывается от Относительности

        /// <summary>
        /// One entry per expected bag, holding per-order Sent flags that HandlingPacket sets and
        /// CheckFilePackets reads.
        /// </summary>
        private FileBagAssemblyInfo[] FileBagAssemblyInfos;

        /// <summary>
        /// Packs received since the last completed bag; PrepareFilePacket hands this list to the
        /// finished bag and starts a new one.
        /// </summary>
        private List<FilePack> CurrentFilePacks;

        internal void HandlingPacket(FilePack Pack)
        {
            lock (Lock)
            {
                // First throws InvalidOperationException when the FileGuid or Order is unknown, so
                // a pack outside the transaction fails before it is stored.
                FileBagAssemblyInfo bagInfo = FileBagAssemblyInfos.First(x => x.FileGuid == Pack.FileGuid);
                FilePackInfo pack = bagInfo.filePackInfos.First(x => x.Order == Pack.Order);



                // A repeated pack is stored again while its flag simply stays true;
                // PrepareFilePacket removes such duplicates.
                CurrentFilePacks.Add(Pack);
                pack.Sent = true;
            }
        }

        /// <summary>
        /// Returns the orders still missing for the bag. When none are missing, the bag is marked
        /// done once and its packets are taken under the lock, so the next bag's packets start a new
        /// list; the file is written on a separate task that is not awaited. Later calls for that
        /// bag return an empty array.
        /// </summary>
        internal async Task<int[]> CheckFilePackets(Guid fileGuid, bool EndTransaction)
        {
            lock (Lock)
            {
                //отбор нужной бэг-инфы
                FileBagAssemblyInfo bagInfo = FileBagAssemblyInfos.First(x => x.FileGuid == fileGuid);

                if (!bagInfo.Sent)
                {
                    int[] loss = FileBagAssemblyInfo.GetNotSent(bagInfo);
                    if (loss.Length == 0)
                    {
                        bagInfo.Sent = true;
                        // EndTransaction from the caller travels with the bag, so CollectFile
                        // knows whether to report the whole transaction as finished.
                        var bag = PrepareFilePacket(bagInfo, EndTransaction);
                        Task.Run(async () => { await CollectFile(bag); });
                    }
                    return loss;
                }
                else
                {
                    return Array.Empty<int>();
                }
            }
        }

        private async Task CollectFile(FileBag fileBag)
        {
            string path;
            // AskWhere bags get a full file path from Customer.AskWhere. The text "Fail" ends the
            // transaction with a null folder; otherwise the file's parent folder becomes
            // DownloadDirectory for the final MasterFinish report.
            if (fileBag.AskWhere)
            {
                path = await Customer.AskWhere(fileBag.FileName);
                if (path == "Fail")
                {
                    Customer.MasterFinish(TransactionGuid, null);
                    return;
                }
                DownloadDirectory = GetFolderPath(path);
            }
            else
            {
                // Other bags are saved as DownloadDirectory\FileName; a name resolving outside
                // that folder, such as one containing ..\, ends the transaction with a null folder
                // instead.
                path = DownloadDirectory + "\\" + fileBag.FileName;
                if (!IsInsideDirectory(DownloadDirectory, path))
                {
                    Customer.MasterFinish(TransactionGuid, null);
                    return;
                }
            }

            MemoryStream memStreamForFile = new MemoryStream();

            // Packs arrive here already sorted by Order, so writing them in list order rebuilds
            // the original bytes.
            foreach (var item in fileBag.FilePackList)
            {
                memStreamForFile.Write(item.Buffer, 0, item.Buffer.Length);
            }
            // An existing file is deleted first because FileMode.CreateNew throws when the file
            // exists.
            if (File.Exists(path))
                File.Delete(path);
            var fstream = new FileStream(path, FileMode.CreateNew);
            fstream.Write(memStreamForFile.ToArray(), 0, memStreamForFile.ToArray().Length);
            fstream.Close();
            // Only the bag flagged as last reports completion, passing the folder the files went
            // to.
            if (fileBag.EndTransaction)
            {
                Customer.MasterFinish(TransactionGuid, DownloadDirectory);
            }
        }

        /// <summary>
        /// Both paths are made absolute and the base gets exactly one trailing separator, so C:\dl
        /// accepts C:\dl\f.txt but rejects C:\dl2\f.txt and C:\dl\..\f.txt; the comparison ignores
        /// case.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string filePath)
        {
            var basePath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(baseDirectory)) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private string GetFolderPath(string filePath)
        {
            // to get path of parent directory  
            var point = filePath.LastIndexOf("\\");
            // Takes everything before the last backslash: C:\d\f.txt gives C:\d. The path must
            // contain a backslash, since an index of -1 makes Substring throw.
            string result = filePath.Substring(0, point);
            return result;
        }

        private FileBag PrepareFilePacket(FileBagAssemblyInfo bagInfo, bool EndTransaction)
        {
            FileBag bag = new FileBag();
            List<FilePack> packs = CurrentFilePacks;
            // A count different from the expected pack count means repeated packs, and the HashSet
            // keeps one pack per FileGuid and Order through FilePack.Equals. With 3 expected packs
            // and order 1 received twice, 4 packs shrink to 3.
            if (CurrentFilePacks.Count != bagInfo.filePackInfos.Length)
            {
                packs = new HashSet<FilePack>(packs).ToList();
            }



            // Sorting by Order restores the sender's chunk order, whatever order the packs arrived
            // in.
            packs.Sort((x, y) => x.Order.CompareTo(y.Order));
            bag.FilePackList = packs;
            bag.FileGuid = bagInfo.FileGuid;
            bag.AskWhere = bagInfo.AskWhere;
            bag.FileName = bagInfo.FileName;
            bag.EndTransaction = EndTransaction;
            // A fresh list, so packs arriving for the next bag never join this one.
            CurrentFilePacks = new List<FilePack>();
            return bag;
        }

        /// <summary>
        /// Summarizes each bag's id, name, AskWhere flag and pack count in list order; the
        /// receiving FileMaster turns these counts into the orders 0 to PacksCount-1 that
        /// GetPackets produced.
        /// </summary>
        public static TransactionInfo GetTransactionInfo(Guid transactionGuid, List<FileBag> list)
        {
            TransactionInfo transactionInfo = new TransactionInfo(transactionGuid);
            transactionInfo.fileBagInfos = new FileBagInfo[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                transactionInfo.fileBagInfos[i] = new FileBagInfo();
                transactionInfo.fileBagInfos[i].FileGuid = list[i].FileGuid;
                transactionInfo.fileBagInfos[i].FileName = list[i].FileName;
                transactionInfo.fileBagInfos[i].AskWhere = list[i].AskWhere;
                transactionInfo.fileBagInfos[i].PacksCount = list[i].FilePackList.Count;
            }
            return transactionInfo;
        }
        #endregion

        #region Старый обработчик
        public async Task HandleFinalTransaction(FilePack Pack, MemoryStream memStream)
        {
        }
        #endregion

        /// <summary>
        /// Opens the folder in Windows Explorer; a null, empty or blank path does nothing.
        /// </summary>
        public static void OpenFolder(string path)
        {
            if (!string.IsNullOrWhiteSpace(path))
            {
                System.Diagnostics.Process.Start("explorer.exe", path);
            }
        }
        #region Завернуть сериализированные объекты на ключ
        /// <summary>
        /// Reads the file as UTF-8 text and hands it to Dilettante.DeShifrovka; a missing file or
        /// any exception yields default(T).
        /// </summary>
        public static T OpenSecureFile<T>(string Path)
        {
            if (!File.Exists(Path))
            {
                return default(T);
            }
            try
            {
                var files = File.ReadAllText(Path, System.Text.UTF8Encoding.UTF8);
                return Dilettante.DeShifrovka<T>(files);
            }
            catch
            {
                return default(T);
            }
        }


        /// <summary>
        /// Writes the text from Dilettante.Shifrovka as UTF-8, replacing any existing file at Path.
        /// </summary>
        public static void SaveSecureFile<T>(T Object, string Path)
        {
            var test = Activator.CreateInstance(Object.GetType());
            var JsonObject = Dilettante.Shifrovka<T>(Object);
            File.WriteAllText(Path, JsonObject, System.Text.Encoding.UTF8);
        }
        #endregion
    }

    /// <summary>
    /// Пакет в котором летят Байты
    /// </summary>
    [Serializable]
    public class FilePack
    {
        public FilePack() { }

        public FilePack(byte[] buffer, Guid fileGuid, int order)
        {
            Buffer = buffer;
            FileGuid = fileGuid;
            Order = order;
        }

        /// <summary>
        /// Сами байты
        /// </summary>
        public byte[] Buffer { get; set; }
        public Guid FileGuid { get; set; }
        public int Order { get; set; }

        /// <summary>
        /// Two packs are equal when they are the same object or share FileGuid and Order; the bytes
        /// are not compared, which is what lets PrepareFilePacket drop repeated packs.
        /// </summary>
        public bool Equals(FilePack other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (Object.Equals(FileGuid, other.FileGuid) && Order == other.Order)
                return true;
            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;

            return Equals((FilePack)obj);
        }

        public override int GetHashCode()
        {
            // Combines the same two fields Equals compares, so equal packs share a hash.
            return HashCode.Combine(FileGuid, Order);
        }
    }

    public class PathPacket
    {
        public PathPacket() {}
        public PathPacket(string path, string destinationPath, bool directory)
        {
            Path = path;
            DestinationPath = destinationPath;
            Directory = directory;
        }

        /// <summary>
        /// Путь до целосного каталога или файла
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// Путь назначения
        /// </summary>
        public string DestinationPath { get; set; }
        /// <summary>
        /// Это папка?
        /// </summary>
        public bool Directory { get; set; }
    }
    /// <summary>
    /// Describes a whole transfer as one FileBagInfo per bag; GetTransactionInfo fills it on the
    /// sending side.
    /// </summary>
    [Serializable]
    public class TransactionInfo
    {
        public TransactionInfo() { }

        public TransactionInfo(Guid transactionGuid)
        {
            TransactionGuid = transactionGuid;
        }

        public FileBagInfo[] fileBagInfos { get; set; }
        public Guid TransactionGuid { get; set; }
    }

    [Serializable]
    public class FileBagInfo
    {
        public FileBagInfo()
        {
            Sent = false;
        }
        public int PacksCount { get; set; }
        public string FileName { get; set; }
        public bool AskWhere { get; set; }
        public Guid FileGuid { get; set; }
        public bool Sent { get; set; }
    }

    [Serializable]
    public class FileBagAssemblyInfo
    {
        /// <summary>
        /// Creates one FilePackInfo per expected pack, with Order equal to its index. With
        /// PacksCount 0 there are none, so GetNotSent returns empty and the bag counts as complete
        /// at its first check.
        /// </summary>
        public FileBagAssemblyInfo(FileBagInfo info)
        {
            FileName = info.FileName;
            AskWhere = info.AskWhere;
            FileGuid = info.FileGuid;
            Sent = false;
            filePackInfos = new FilePackInfo[info.PacksCount];
            for (int i = 0; i < info.PacksCount; i++)
            {
                filePackInfos[i] = new FilePackInfo();
                filePackInfos[i].Order = i;
            }
        }
        public static FileBagAssemblyInfo[] GetMass(FileBagInfo[] info)
        {
            FileBagAssemblyInfo[] result = new FileBagAssemblyInfo[info.Length];
            for (int i = 0; i < info.Length; i++)
            {
                result[i] = new FileBagAssemblyInfo(info[i]);
            }
            return result;
        }

        public FilePackInfo[] filePackInfos { get; set; }
        public string FileName { get; set; }
        public bool AskWhere { get; set; }
        public Guid FileGuid { get; set; }
        public bool Sent { get; set; }

        /// <summary>
        /// Lists the orders still marked unsent, in ascending order since filePackInfos is indexed
        /// by order.
        /// </summary>
        public static int[] GetNotSent(FileBagAssemblyInfo Bag)
        {
            var result = new List<int>();
            foreach (var item in Bag.filePackInfos)
            {
                if (!item.Sent)
                {
                    result.Add(item.Order);
                }
            }
            return result.ToArray();
        }
    }

    [Serializable]
    public class FilePackInfo
    {
        public FilePackInfo()
        {
            Sent = false;
        }
        public int Order { get; set; }
        public bool Sent { get; set; }
    }

    [Serializable]
    public class AddSendPackInfo
    {
        public int[] Orders { get; set; }
    }
}
