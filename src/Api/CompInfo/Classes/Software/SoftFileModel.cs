/*
 * Holds one file's raw bytes alongside the module, name and path strings that describe it.
 */
namespace Snitch.Api.CompInfo.Classes.Software;
public class SoftFileModel
{
    public string Module { get; set; }
    public string Name { get; set; }
    public string Path { get; set; }
    public byte[] FileArray { get; set; }
}
