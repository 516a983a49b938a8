using System.Drawing;
using System.Text;
using Snitch.Core.Abstractions.Server;
using Snitch.Core.NFile;
using Xunit;

namespace Snitch.Tests.Files;

[Collection("Host")]
public class FileMasterTests : IDisposable
{
    private readonly string root = Directory.CreateTempSubdirectory("files-").FullName;

    public void Dispose() => Directory.Delete(root, true);

    private class Customer : IFinishMaster
    {
        public TaskCompletionSource<string> Finished = new();
        public string Where = "Fail";

        public Task MasterFinish(Guid TransactionGuid, string downloadDirectory)
        {
            Finished.TrySetResult(downloadDirectory);
            return Task.CompletedTask;
        }

        public Task<string> AskWhere(string fileName) => Task.FromResult(Where);
    }

    [Fact]
    public async Task RoundTrip_TwoFiles_LostPacketAskedAgain_EndsWithIdenticalFiles()
    {
        var src = Directory.CreateDirectory(Path.Combine(root, "src")).FullName;
        var a = Path.Combine(src, "a.bin");
        var b = Path.Combine(src, "b.txt");
        File.WriteAllBytes(a, Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray());
        File.WriteAllText(b, "second file");
        var bags = FileMaster.PackagingFiles(FileMaster.GetFileList(new List<string> { a, b }), 1000);
        var info = FileMaster.GetTransactionInfo(Guid.NewGuid(), bags);
        var customer = new Customer();
        // The code joins the folder and the name with a backslash, a plain name character here: the
        // trailing separator keeps the files inside the folder.
        var download = Path.Combine(root, "dl") + "/";
        var receiver = new FileMaster(download, info.TransactionGuid, customer, info.fileBagInfos);

        foreach (var pack in bags[0].FilePackList.Where(p => p.Order != 1))
            receiver.HandlingPacket(pack);
        Assert.Equal(new[] { 1 }, await receiver.CheckFilePackets(bags[0].FileGuid, bags[0].EndTransaction));
        receiver.HandlingPacket(bags[0].FilePackList[1]);
        Assert.Empty(await receiver.CheckFilePackets(bags[0].FileGuid, bags[0].EndTransaction));
        foreach (var pack in bags[1].FilePackList)
            receiver.HandlingPacket(pack);
        Assert.Empty(await receiver.CheckFilePackets(bags[1].FileGuid, bags[1].EndTransaction));

        Assert.Equal(download, await customer.Finished.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.True(SpinWait.SpinUntil(() =>
            Same(a, download + "\\a.bin") && Same(b, download + "\\b.txt"), 5000));
    }

    [Fact]
    public async Task AskWhere_ObjectIsWrittenWhereTheCustomerSays()
    {
        var bags = FileMaster.PackagingObject("clipboard text", "t.txt", 8);
        var info = FileMaster.GetTransactionInfo(Guid.NewGuid(), bags);
        // The answer is a Windows path: the folder is the text before its last backslash.
        var customer = new Customer { Where = root + "/chosen\\t.txt" };
        var receiver = new FileMaster(root, info.TransactionGuid, customer, info.fileBagInfos);

        bags[0].FilePackList.ForEach(receiver.HandlingPacket);
        Assert.Empty(await receiver.CheckFilePackets(bags[0].FileGuid, true));

        Assert.Equal(root + "/chosen", await customer.Finished.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Equal("clipboard text", File.ReadAllText(customer.Where, Encoding.Unicode));
    }

    private static bool Same(string source, string copy)
    {
        try { return File.ReadAllBytes(source).SequenceEqual(File.ReadAllBytes(copy)); }
        catch (IOException) { return false; }
    }

    [Fact]
    public void GetFileList_EmptyList_PackagingThrows()
    {
        var paths = FileMaster.GetFileList(new List<string>());

        Assert.Empty(paths);
        Assert.Throws<ArgumentOutOfRangeException>(() => FileMaster.PackagingFiles(paths, 1000));
    }

    [Fact]
    public void PackagingFiles_Directory_SubfolderBagHasOneEmptyPacket()
    {
        var docs = Directory.CreateDirectory(Path.Combine(root, "docs")).FullName;
        Directory.CreateDirectory(Path.Combine(docs, "sub"));
        File.WriteAllText(Path.Combine(docs, "sub", "x.txt"), "x");

        var paths = FileMaster.GetFileList(new List<string> { docs });
        var bags = FileMaster.PackagingFiles(paths, 1000);

        Assert.Equal(new[] { "docs/sub", "docs/sub/x.txt" }, paths.Select(p => p.DestinationPath));
        Assert.True(bags[0].Directory);
        Assert.Equal(0, Assert.Single(bags[0].FilePackList).Buffer.Length);
        Assert.Equal(new[] { false, true }, bags.Select(x => x.EndTransaction));
    }

    [Fact]
    public void PackagingObject_EachKnownType_AndOtherTypeGivesNoPackets()
    {
        var text = FileMaster.PackagingObject("привет", "t.txt", 4).Single();
        Assert.True(text.AskWhere && text.EndTransaction);
        Assert.Equal("привет", Encoding.Unicode.GetString(text.FilePackList.SelectMany(p => p.Buffer).ToArray()));
        Assert.Equal(3, text.FilePackList.Count);

        var stream = FileMaster.PackagingObject(new MemoryStream(new byte[] { 1, 2, 3 }), "m", 1000).Single();
        Assert.Equal(new byte[] { 1, 2, 3 }, stream.FilePackList.Single().Buffer);

        var bitmap = FileMaster.PackagingObject(new Bitmap(2, 2), "b.bmp", 1000).Single();
        Assert.Equal("BM", Encoding.ASCII.GetString(bitmap.FilePackList[0].Buffer, 0, 2));

        Assert.Empty(FileMaster.PackagingObject(42, "n", 1000).Single().FilePackList);
    }

    [Fact]
    public void Helpers_CopyListAndDelete()
    {
        var from = Path.Combine(root, "from");
        Directory.CreateDirectory(Path.Combine(from, "a", "b"));
        File.WriteAllText(Path.Combine(from, "top.txt"), "1");
        File.WriteAllText(Path.Combine(from, "a", "b", "deep.txt"), "2");

        Assert.Equal(new[] { "a", "a/b" }, FileMaster.GetAllDirectories(from).Select(d => Path.GetRelativePath(from, d)));
        Assert.Equal(new[] { "top.txt", "a/b/deep.txt" }, FileMaster.GetAllFile(from).Select(f => Path.GetRelativePath(from, f)));

        var to = Path.Combine(root, "to");
        Assert.True(FileMaster.CopyDirecroty(from, to + "/").IsSuccess);
        Assert.Equal("2", File.ReadAllText(Path.Combine(to, "\\from", "a", "b", "deep.txt")));

        var list = Path.Combine(root, "list");
        Assert.True(FileMaster.CopyCarefully(from, new List<string> { Path.Combine(from, "a", "b", "deep.txt") }, list).IsSuccess);
        Assert.Equal(new[] { "a/b/deep.txt" }, FileMaster.GetAllFile(list).Select(f => Path.GetRelativePath(list, f)));

        Assert.True(FileMaster.DelAll(from).IsSuccess);
        Assert.True(Directory.Exists(from));
        Assert.Empty(Directory.EnumerateFileSystemEntries(from));
        Assert.False(FileMaster.CopyCarefully(from + "-missing", to).IsSuccess);
    }

    [Fact]
    public void OpenFolder_StartsExplorerWithTheFolder()
    {
        var bin = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/bin"));
        var path = Environment.GetEnvironmentVariable("PATH");
        if (!path.Split(':').Contains(bin))
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        var folder = Path.Combine(root, "open me");

        FileMaster.OpenFolder(folder);

        var log = Stubs.HostState.PathOf("explorer.log");
        Assert.True(SpinWait.SpinUntil(() => File.Exists(log) && File.ReadAllLines(log).Contains(folder), 5000));
    }
}
