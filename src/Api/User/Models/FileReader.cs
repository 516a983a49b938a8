/*
 * Loads one model of type T from a file under a fixed folder, joining the folder and file name as
 * plain strings. A missing file yields default, which is null for classes. Existing text is read
 * as UTF-8, passed through Encryptor.DeShifrovka with fixed parameters, and parsed as JSON.
 */
using System.Text.Json;
using Snitch.Core.Abstractions.Interface;
using System.Text;
using Snitch.Core.Utilities;

namespace Snitch.Api.User.Models;


public class FileReader<T> : IReader<T>
    where T : IReadFromFileAble, new()
{
    private readonly string _path;

    public FileReader(string path)
    {
        _path = path;
    }
    public T ReadFromFile(string filename)
    {
        var path = _path + filename;
        if (!File.Exists(path))
            return default;
        
        return JsonSerializer.Deserialize<T>(
            Encryptor.DeShifrovka(File.ReadAllText(path, Encoding.UTF8), "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 2,
                "IV_PLACEHOLDER16", 256));
    }
}
