using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Servers;
using Snitch.Api.Request.Classes;
using Snitch.Api.User;
using Snitch.Client.Service;
using Xunit;

namespace Snitch.Tests.Api;

[CollectionDefinition("Api", DisableParallelization = true)]
public class ApiCollection : ICollectionFixture<ApiFixture>
{
}

/// <summary>
/// The stand-in API server on a free loopback port, with a certificate made here and trusted through
/// SSL_CERT_FILE, and the settings a start writes (stubs/Servers/Setup.cs) in a fresh folder per start.
/// </summary>
public class ApiFixture : IAsyncLifetime
{
    public static X509Certificate2 Certificate { get; private set; }
    public static string CertificateFile { get; private set; }
    public ApiServer Server { get; private set; }
    public ConnectionInfoModel Address => new() { IP = "127.0.0.1", Port = Server.Port };

    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    /// <summary>Before any TLS use in this process, as the root store is read once (natively).</summary>
    [ModuleInitializer]
    internal static void TrustCertificate()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        Certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        CertificateFile = Path.Combine(Directory.CreateTempSubdirectory().FullName, "api-cert.pem");
        File.WriteAllText(CertificateFile, Certificate.ExportCertificatePem());
        setenv("SSL_CERT_FILE", CertificateFile, 1);
    }

    private readonly string _previousHostDir = Environment.GetEnvironmentVariable("SNITCH_HOST_DIR");

    /// <summary>The Local sync reads the sample host data (and writes none).</summary>
    public Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("SNITCH_HOST_DIR", FindUp("stubs/host"));
        Server = new ApiServer("127.0.0.1", 0, Certificate);
        NewStart();
        return Task.CompletedTask;
    }

    public async Task DisposeAsync()
    {
        Environment.SetEnvironmentVariable("SNITCH_HOST_DIR", _previousHostDir);
        await Server.DisposeAsync();
    }

    /// <summary>
    /// The next start: no cached connectors, syncs or CRM settings; unless keepFiles, the settings
    /// folders are new and hold what the setup writes, pointing at server (default: this one).
    /// </summary>
    public void NewStart(bool keepFiles = false, ConnectionInfoModel server = null)
    {
        foreach (var (type, field) in new[] { (typeof(Connector), "instance"), (typeof(Connector), "instanceLocal"), (typeof(Connector), "instanceLVUC"),
                     (typeof(CompSync), "instance"), (typeof(CompSync), "instanceLocal"), (typeof(CompSync), "instanceLVUC"), (typeof(CRMConfiguration), "_instance") })
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        if (keepFiles)
            return;
        var folder = Directory.CreateTempSubdirectory().FullName;
        Connector.GlobalPath = Connector.LVUCPath = Path.Combine(folder, "Config");
        Connector.LocalPath = Path.Combine(folder, "ConfigLocal");
        Setup.WriteSettings(server ?? Address);
    }

    public static ConnectionInfoModel DeadAddress()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        listener.Stop();
        return new ConnectionInfoModel { IP = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port };
    }

    public static string FindUp(string relative)
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (Directory.Exists(Path.Combine(dir.FullName, relative)))
                return Path.Combine(dir.FullName, relative);
        return null;
    }
}
