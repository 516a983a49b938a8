/*
 * Writes models into a fixed folder, creating the folder on construction and ignoring any error
 * from doing so. SaveToFile joins the folder with the object's own FileName and serializes the
 * object as its runtime type. It passes the JSON through Encryptor.Shifrovka with the same fixed
 * parameters FileReader uses, then overwrites the file as UTF-8.
 */
using System.Text;
using Snitch.Core.Abstractions.Interface;
using System.Text.Json;
using Snitch.Core.Utilities;
namespace Snitch.Api.User.Models
{
    public class FileSaver : ISaver
    {
        private readonly string _path;
        public FileSaver(string path)
        {
            _path = path;
            try
            {
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
            }
            catch(Exception ex)
            {
                
            }
        }

        public void SaveToFile(ISaveToFileAble saveToFileAble)
        {
            var newPath = _path + saveToFileAble.FileName;
            var t = Activator.CreateInstance(saveToFileAble.GetType());
            var serializedString = Encryptor.Shifrovka
            (
                JsonSerializer.Serialize<object>(saveToFileAble),"PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 2,
                "IV_PLACEHOLDER16", 256
            );
            // If the folder is missing or cannot be written, WriteAllText throws to the caller.
            File.WriteAllText(newPath, serializedString, Encoding.UTF8);
        }
    }
}
