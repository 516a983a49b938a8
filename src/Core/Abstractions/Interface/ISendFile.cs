/*
 * Declares file sending: reaching the other side, sending a list of files, and opening a folder.
 * The folder path defaults to an empty string.
 */
namespace Snitch.Core.Abstractions.Interface
{
    public interface ISendFile
    {
        Task GetOverSide();
        Task StartSendFile(List<string> FileList);
        Task SendOpenFolder(string Path = "");
    }
}
