// Writes, in the work folder (the current directory, or the folder given), the settings that point the program at the
// stand-in servers on this machine: the encrypted ConnectionSettings.json of the Global connector, the
// address book's address packs, and the installed-files layout whose file versions SoftwareVersions reads
// (copies of the program's own assembly), all pointing at the stand-in API server. Run when the servers
// start; the address book keeps the entries other servers wrote.
using Snitch.Api;
using Snitch.Api.User;
using Snitch.Api.User.Models;
using Snitch.Client.Service;
using Snitch.Core.Config;
using Snitch.Core.Utilities;

namespace Servers;

public static class Setup
{
    public static void WriteSettings(ConnectionInfoModel api, string folder = "")
    {
        new FileSaver(Path.Combine(folder, Connector.GlobalPath)).SaveToFile(new ConnectionSettingsModel(api.IP, api.Port.ToString()) { FileName = ConnectionSettingsModel.FileNameToSave });

        Directory.CreateDirectory(Path.Combine(folder, AppPath.MainConfigPath));
        var file = Path.Combine(folder, AppPath.MainConfigPath + AddressStorage.FileName);
        var book = File.Exists(file) ? Dilettante.DeShifrovka<AddressStorage>(File.ReadAllText(file)) : new AddressStorage();
        book.LVIDAdrresses = book.GlobalApiAdrresses = book.LocalApiAdrresses = book.LVUCAdrresses =
            Dilettante.Shifrovka(new AddressPack { Adrresses = new[] { api } });
        File.WriteAllText(file, Dilettante.Shifrovka(book));

        Directory.CreateDirectory(Path.Combine(folder, AppPath.LiteViewerPath));
        foreach (var exe in new[] { AppPath.ClientPath, AppPath.LiteViewerPath + "\\Service\\" + AppPath.ServiceName + ".exe", AppPath.LiteViewerPath + "\\Updater\\Updater.exe" })
            File.Copy(typeof(Connector).Assembly.Location, Path.Combine(folder, exe), true);
    }
}
