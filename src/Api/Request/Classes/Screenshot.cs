/*
 * Carries one screenshot for a Request, both as raw bytes and as a Base64 string.
 */
using System.Text.Json.Serialization;

namespace Snitch.Api.Request.Classes;

public class Screenshot
{
    [JsonIgnore] private const string FileNameTosave = @"\scr.jpg";

    public byte[] Buf { get; set; }

    public string ScreenShotBase64String { get; set; }

    public Screenshot(string path)
    {
    }
}
