/*
 * Locates the installed client, its updater and its service, and reports their file versions.
 * CheckPath and CheckPathSelfContained fill the shared static path fields. They prefer the client
 * folder under Program Files and fall back to the running assembly's location. Every version
 * method calls one of them first, so the paths are resolved again on each call. GetCurrentVersions
 * reads three executables into a SoftVersions. The self-contained methods list each .dll and .exe
 * with its folder relative to the client root and its file version, either for the install or for
 * a staged update under Temp\Update.
 */
using Snitch.Core.NFile;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Snitch.Api.CompInfo.Classes.Software
{
    public class SoftwareVersions
    {
        static string ProgramFilesPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        private static string ClientPath;
        private static string UpdaterPath;
        private static string ServicePath;

        private static string ClientName = "LiteViewer";
        private static string UpdaterName = "Updater";
        private static string ServiceName = "LiteViewerService";

        public static SoftVersions GetCurrentVersions()
        {
            CheckPath();

            var ClientReader = FileVersionInfo.GetVersionInfo(ClientPath + $@"\{ClientName}.exe");
            var ServiceReader = FileVersionInfo.GetVersionInfo(ServicePath + $@"\{ServiceName}.exe");
            var UpdaterReader = FileVersionInfo.GetVersionInfo(UpdaterPath + $@"\{UpdaterName}.exe");

            // A missing executable or a FileVersion that Version.Parse cannot read throws, failing
            // the whole call.
            SoftVersions versionModel = new SoftVersions() { ClientVersion = Version.Parse(ClientReader.FileVersion), ServiceVersion = Version.Parse(ServiceReader.FileVersion), UpdaterVersion = Version.Parse(UpdaterReader.FileVersion) };

            return versionModel;
        }

        public static SoftResourceInfo[] GetSelfContainedCurentVersions()
        {
            CheckPathSelfContained();

            List<SoftResourceInfo> files = new List<SoftResourceInfo>();

            foreach (var item in FileMaster.GetAllFile(ClientPath))
            {
                // Skips files staged under the install's Temp folder and the uninstaller.
                if (item.Contains(ClientPath + @"\Temp") || item.Contains("unins000.exe"))
                    continue;

                if (item.Contains(".dll") || item.Contains(".exe"))
                {
                    var info = new FileInfo(item);
                    // The folder is stored relative to ClientPath. For example,
                    // ClientPath\runtimes\x64 becomes \runtimes\x64, and a file at the root gets
                    // an empty string.
                    files.Add(new SoftResourceInfo(info.Name, info.DirectoryName.Replace(ClientPath, ""), FileVersionInfo.GetVersionInfo(info.FullName).FileVersion));
                }
            }

            return files.ToArray();
        }

        public static SoftResourceInfo[] GetSelfContainedUpdateVersions()
        {
            CheckPathSelfContained();

            // No staging folder gives null, not an empty array.
            if (!Directory.Exists(ClientPath + @"\Temp\Update"))
                return null;

            List<SoftResourceInfo> files = new List<SoftResourceInfo>();

            foreach (var item in FileMaster.GetAllFile(ClientPath + @"\Temp\Update"))
            {
                if (item.Contains("unins000.exe"))
                    continue;

                if (item.Contains(".dll") || item.Contains(".exe"))
                {
                    // Drops names such as X.dll.config or X.exe.manifest, which the substring test
                    // above would let through.
                    if (item.Contains(".config") || item.Contains(".manifest"))
                        continue;

                    var info = new FileInfo(item);
                    files.Add(new SoftResourceInfo(info.Name, info.DirectoryName.Replace(ClientPath + @"\Temp\Update", ""), FileVersionInfo.GetVersionInfo(info.FullName).FileVersion));
                }
            }

            return files.ToArray();
        }

        public static Assembly GetAssembly()
        {
            Assembly assembly = null;

            try
            {
                // GetEntryAssembly can return null, for example when called from unmanaged code.
                // The finally block then falls back to the executing assembly.
                assembly = Assembly.GetEntryAssembly();
            }
            finally
            {
                if (assembly == null)
                    assembly = Assembly.GetExecutingAssembly();
            }

            return assembly;
        }

        public static void CheckPath()
        {
            ClientPath = ProgramFilesPath + @"\LiteViewer";

            if (Directory.Exists(ClientPath))
            {
                UpdaterPath = ProgramFilesPath + @"\LiteViewer\Updater";
                ServicePath = ProgramFilesPath + @"\LiteViewer\Service";
            }
            else
            {
                Assembly assembly = GetAssembly();
                FileInfo file = new FileInfo(assembly.Location);

                // The fallback treats the running assembly as one level below the client root. For
                // example, Root\Service\x.exe gives Root, Root\Updater and Root\Service.
                ClientPath = file.Directory.Parent.FullName;
                UpdaterPath = ClientPath + @"\Updater";
                ServicePath = ClientPath + @"\Service";
            }
        }

        public static void CheckPathSelfContained()
        {
            ClientPath = ProgramFilesPath + @"\LiteViewer";

            if (Directory.Exists(ClientPath))
                return;
            else
            {
                Assembly assembly = GetAssembly();
                FileInfo file = new FileInfo(assembly.Location);

                // In the self-contained layout, the running assembly's own folder is the client
                // root.
                ClientPath = file.Directory.FullName;
            }
        }
    }
}
