/*
 * Stages and applies updates for the client and its updater program. CheckPath(selfContained) must
 * run first, because it fills the static ClientPath, UpdaterPath, TempPath, UpdatePath and
 * BoundPackPath that the other methods read. In self-contained mode it also empties the
 * Temp\Update staging folder. UnpackingUpdate writes received bytes to disk, either extracting a
 * zip into staging or placing one file inside UpdatePath. UpdateUpdater then kills any running
 * Updater process and copies the updater files into place. StartUpdater runs the copy in TempPath
 * and waits for it to exit.
 */
using Snitch.Core.NFile;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Snitch.Api.CompInfo.Classes.Software
{
    public static class UpdateManager
    {
        static string UpdaterName = "Updater";

        static string ProgramFilesPath;
        static string ClientPath;
        static string UpdaterPath;
        static string TempPath;
        static string UpdatePath;
        static string BoundPackPath;

        /// <summary>
        /// True in a 64-bit process, where pointers are 8 bytes. It selects the 64 or 86 package
        /// folder and zip name.
        /// </summary>
        static bool Is64Bit { get { return Marshal.SizeOf(typeof(IntPtr)) == 8; } }

        public static void CheckPath(bool selfContained)
        {
            ProgramFilesPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            ClientPath = ProgramFilesPath + @"\LiteViewer";

            if (selfContained)
            {
                if (Directory.Exists(ClientPath))
                {
                    UpdaterPath = ClientPath;
                    TempPath = ProgramFilesPath + @"\LiteViewer\Temp";
                }
                else
                {
                    Assembly assembly = SoftwareVersions.GetAssembly();
                    FileInfo file = new FileInfo(assembly.Location);

                    ClientPath = file.Directory.FullName;
                    UpdaterPath = ClientPath;
                    TempPath = ClientPath + @"\Temp";
                }

                UpdatePath = TempPath + @"\Update";

                // The staging folder is recreated empty on every self-contained CheckPath,
                // discarding files from any earlier run.
                if (Directory.Exists(UpdatePath))
                {
                    Directory.Delete(UpdatePath, true);
                    Directory.CreateDirectory(UpdatePath);
                }
                else
                {
                    Directory.CreateDirectory(UpdatePath);
                }

                if (Is64Bit)
                    BoundPackPath = TempPath + @"\BoundPack64.zip";
                else
                    BoundPackPath = TempPath + @"\BoundPack86.zip";

                return;
            }


            if (Directory.Exists(ClientPath))
            {
                UpdaterPath = ProgramFilesPath + @"\LiteViewer\Updater";
                TempPath = ProgramFilesPath + @"\LiteViewer\Temp";
            }
            else
            {
                Assembly assembly = SoftwareVersions.GetAssembly();
                FileInfo file = new FileInfo(assembly.Location);

                // The non-self-contained fallback treats the running assembly's parent folder as
                // the client root, as SoftwareVersions.CheckPath does.
                ClientPath = file.Directory.Parent.FullName;
                UpdaterPath = ClientPath + @"\Updater";
                TempPath = ClientPath + @"\Temp";
            }

            // Non-self-contained updates stage only the updater, under an architecture folder. For
            // example, a 64-bit process uses Temp\Update\64\Updater.
            if (Is64Bit)
                UpdatePath = TempPath + @"\Update\64\Updater";
            else
                UpdatePath = TempPath + @"\Update\86\Updater";
        }

        public static bool UnpackingUpdate(byte[] FileM)
        {
            try
            {
                // The timestamp keeps names apart only to the second. WriteZip uses
                // FileMode.CreateNew, so a second call within the same second throws and returns
                // false.
                var zipPath = TempPath + $@"\[{DateTime.Now.ToString("dd-MM-yyyy HH-mm-ss")}] UpdatePack.zip";
                WriteZip(zipPath, FileM);
                // With selfContained false, Unzip appends \Update, so this extracts into
                // TempPath\Update and overwrites matching files.
                Unzip(zipPath, TempPath, false);
                DeleteZip(zipPath);

                return true;
            }
            catch { return false; }
        }

        public static bool UnpackingUpdate(SoftFileModel fileModel)
        {
            try
            {
                // Any module whose name contains "BoundPack" is treated as a zip and extracted
                // straight into UpdatePath.
                if (fileModel.Module.Contains("BoundPack"))
                {
                    var zipPath = TempPath + $@"\[{DateTime.Now.ToString("dd-MM-yyyy HH-mm-ss")}] BoundPack.zip";
                    WriteZip(zipPath, fileModel.FileArray);
                    Unzip(zipPath, UpdatePath, true);
                    DeleteZip(zipPath);
                }
                else
                {
                    // fileModel.Path is appended as-is, so it should begin with a separator. For
                    // example, Path \runtimes with Name a.dll gives UpdatePath\runtimes\a.dll.
                    string targetDirectory = UpdatePath + fileModel.Path;
                    string targetFile = targetDirectory + @"\" + fileModel.Name;

                    // Both the directory and the file's resolved folder are normalized and must
                    // lie inside UpdatePath. A Path or Name using ..\ to climb out returns false
                    // before anything is written.
                    if (!IsWithinUpdatePath(targetDirectory) || !IsWithinUpdatePath(Path.GetDirectoryName(Path.GetFullPath(targetFile))))
                        return false;

                    if (!Directory.Exists(targetDirectory))
                        Directory.CreateDirectory(targetDirectory);

                    // Writes the raw bytes as an ordinary file. Because of CreateNew, a file that
                    // already exists at that path makes the call fail.
                    WriteZip(targetFile, fileModel.FileArray);
                }

                return true;
            }
            catch { return false; }
        }

        private static bool IsWithinUpdatePath(string path)
        {
            // Both sides end with exactly one separator before comparing, so C:\x\Update2 is not
            // taken as inside C:\x\Update. The comparison ignores case.
            string basePath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(UpdatePath)) + Path.DirectorySeparatorChar;
            string fullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path)) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private static void WriteZip(string path, byte[] fileM)
        {
            FileStream file = new FileStream(path, FileMode.CreateNew);
            file.Write(fileM, 0, fileM.Length);
            file.Close();
        }

        private static void Unzip(string zipPath, string tempPath, bool selfContained)
        {
            if (!selfContained)
                tempPath += @"\Update";

            if (!Directory.Exists(tempPath))
                Directory.CreateDirectory(tempPath);

            // The overwrite flag replaces existing files of the same name instead of failing.
            ZipFile.ExtractToDirectory(zipPath, tempPath, true);
        }

        private static void DeleteZip(string zipPath)
        {
            var info = new FileInfo(zipPath);
            info.Delete();
        }

        public static bool OnlyUpdater()
        {
            List<string> files = Snitch.Core.NFile.FileMaster.GetAllFile(UpdatePath);

            // True only when the staging tree holds exactly one file and its path contains
            // Updater.exe.
            if (files.Count == 1 && files[0].Contains("Updater.exe"))
                return true;

            return false;
        }

        public static async Task UpdateUpdater(bool selfContained)
        {
            if (selfContained)
            {
                List<string> UpdaterList = new List<string>();

                // The first pass collects every file in the client tree whose name contains
                // "Updater". It kills running Updater processes and copies those files into
                // TempPath, where StartUpdater runs the updater.
                foreach (var file in FileMaster.GetAllFile(ClientPath))
                {
                    var info = new FileInfo(file);

                    if (info.Name.Contains("Updater"))
                        UpdaterList.Add(file);
                }

                if (UpdaterList.Count > 0)
                {
                    foreach (var p in Process.GetProcessesByName(UpdaterName))
                    {
                        p.Kill();
                    }

                    foreach (var file in UpdaterList)
                    {
                        var info = new FileInfo(file);

                        // Each copy is retried once a second for up to 60 seconds while the file
                        // stays locked. In this pass, a copy that still fails after the last try
                        // is skipped.
                        for (int i = 0; i < 60; i++)
                        {
                            await Task.Delay(1000);

                            try
                            {
                                // Files are copied flat by name, so any subfolder structure under
                                // the source is lost.
                                File.Copy(file, TempPath + @"\" + info.Name, true);
                                break;
                            }
                            catch
                            { continue; }
                        }
                    }
                }

                // The second pass installs the staged updater files into both ClientPath and
                // TempPath, then deletes the staged copies.
                UpdaterList = new List<string>();

                foreach (var file in FileMaster.GetAllFile(UpdatePath))
                {
                    var info = new FileInfo(file);

                    if (info.Name.Contains("Updater"))
                        UpdaterList.Add(file);
                }

                if (UpdaterList.Count > 0)
                {
                    foreach (var p in Process.GetProcessesByName(UpdaterName))
                    {
                        p.Kill();
                    }

                    foreach (var file in UpdaterList)
                    {
                        var info = new FileInfo(file);

                        // The filter catch when (i < 59) lets the 60th failure escape the method.
                        // An updater file that cannot be placed within a minute therefore aborts
                        // the update before anything is deleted.
                        for (int i = 0; i < 60; i++)
                        {
                            await Task.Delay(1000);

                            try
                            {
                                File.Copy(file, ClientPath + @"\" + info.Name, true);
                                break;
                            }
                            catch when (i < 59)
                            { continue; }
                        }

                        for (int i = 0; i < 60; i++)
                        {
                            await Task.Delay(1000);

                            try
                            {
                                File.Copy(file, TempPath + @"\" + info.Name, true);
                                break;
                            }
                            catch when (i < 59)
                            { continue; }
                        }
                    }

                    foreach (var file in UpdaterList)
                    {
                        File.Delete(file);
                    }
                }
            }
            else
            {
                // Non-self-contained: mirrors the staged folder tree into UpdaterPath, overwrites
                // the files, then removes the staging folder.
                if (Directory.Exists(UpdatePath))
                {
                    foreach (var p in Process.GetProcessesByName(UpdaterName))
                    {
                        p.Kill();
                    }

                    CheckDirectory(UpdatePath, UpdaterPath);
                    UpdateFiles(UpdatePath, UpdaterPath);
                    Directory.Delete(UpdatePath, true);
                }
            }
        }

        public static void StartUpdater(bool selfContained)
        {
            // Runs the updater copy from TempPath, passing "True" or "False" as its only argument.
            Process process = Process.Start(new ProcessStartInfo
            {
                FileName = TempPath + $@"\{UpdaterName}.exe"
                ,
                Arguments = selfContained.ToString()
                ,
                RedirectStandardOutput = false
                ,
                RedirectStandardError = false
                ,
                UseShellExecute = false
                ,
                CreateNoWindow = true
                ,
                Verb = "runas"
            });

            using (process)
            {
                // Process.Start may return null, which is raised as an exception. Otherwise the
                // call blocks until the updater exits.
                if (process == null)
                    throw new Exception("Процесс не был запущен.");

                process.WaitForExit();
            }
        }

        private static void CheckDirectory(string FromPath, string ToPath)
        {
            if (!Directory.Exists(ToPath))
                Directory.CreateDirectory(ToPath);

            foreach (var item in FileMaster.GetAllDirectories(FromPath))
            {
                // Target paths come from replacing the FromPath text with ToPath. For example,
                // FromPath T\Update\64\Updater with item T\Update\64\Updater\lang gives
                // ToPath\lang.
                string directory = item.Replace(FromPath, ToPath);
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);
            }
        }

        private static void UpdateFiles(string FromPath, string ToPath)
        {
            foreach (var item in FileMaster.GetAllFile(FromPath))
            {
                string directory = item.Replace(FromPath, ToPath);
                // Overwrites existing files. CheckDirectory must run first so that every target
                // folder exists.
                File.Copy(item, directory, true);
            }
        }
    }
}
