// Writes the address book that the program reads (AddressStorage, Dilettante-encoded) into the
// working folder, each server's entry an AddressPack pointing at 127.0.0.1 on this machine.
using System.Text;
using Snitch.Api;
using Snitch.Client.Service;
using Snitch.Core.Config;
using Snitch.Core.Utilities;

namespace Servers;

public static class AddressBook
{
    public static string Pack(int port) =>
        Dilettante.Shifrovka(new AddressPack { Adrresses = new[] { new ConnectionInfoModel { IP = "127.0.0.1", Port = port } } });

    public static void Save(AddressStorage book) =>
        File.WriteAllText(AppPath.MainConfigPath + AddressStorage.FileName, Dilettante.Shifrovka(book), Encoding.UTF8);
}
