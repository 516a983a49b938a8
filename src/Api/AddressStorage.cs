/*
 * Holds the server addresses and support-mail settings the application works with.
 * GetAddressStorage reads ASS.json from the LiteViewer Config folder under Program Files as UTF-8
 * and turns its text into an AddressStorage through Dilettante.DeShifrovka. AddressPack groups
 * ConnectionInfoModel entries, and SupportEmailInfo holds mail server fields.
 */
using Newtonsoft.Json;
using Snitch.Client.Service;
using System.Text.Json;
using Snitch.Core.Abstractions.Interface;
using Snitch.Core.Utilities;

namespace Snitch.Api
{
    //Application Address Storage
    public class AddressStorage
    {
        [System.Text.Json.Serialization.JsonIgnore]
        public const string FileName = @"\ASS.json";
        public string GlobalApiAdrresses { get; set; }
        public string LocalApiAdrresses { get; set; }
        public string LVIDAdrresses { get; set; }
        public string LVUCAdrresses { get; set; }
        public string HandShakeServerAdrresses { get; set; }
        public string ProxyServerAdrresses { get; set; }
        public string SupportEmailInfo { get; set; }

        public static AddressStorage GetAddressStorage()
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // The full path is written out here and FileName is not used. A missing folder or file
            // makes ReadAllText throw, and that exception reaches the caller.
            string filetext = File.ReadAllText(path + @"\LiteViewer\Config\ASS.json", System.Text.Encoding.UTF8);
            
            AddressStorage currentAddressStorage = Dilettante.DeShifrovka<AddressStorage>(filetext);
            
            return currentAddressStorage;
        }

        
    }
    public class AddressPack 
    {
        public ConnectionInfoModel[] Adrresses { get; set; }

    }
    public class SupportEmailInfo
    {
        public string SmtpServer { get; set; }
        public string From { get; set; }
        public string Pass { get; set; }
        public string To { get; set; }
    }
}
