// Stand-in for the organisation's HTTPS API server (sign-in, comp, request, message, org, id), written
// from the calls of the clients in src/Api. It keeps users, tokens, computers, public ids, requests and
// messages in memory, so each answer follows from what was sent before. HTTPS with a certificate made on
// this machine (stubs/setup.sh, or the tests), which the clients trust through SSL_CERT_FILE.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Snitch.Api.IdApi;
using Snitch.Api.Request.Classes;
using Snitch.Api.SendMessage.Models;
using Snitch.Api.User.Models;
using Snitch.Core.Utilities;

namespace Servers;

public class ApiServer : IAsyncDisposable
{
    /// <summary>The public id the client sends while it has none of its own.</summary>
    private const int NoPublicId = 999999999;

    public class Account
    {
        public long Id;
        public string Username;
        public string Password;
        public int OrgId;
        public int ClientId;
        public int PersonId;
    }

    private readonly object _sync = new();
    private readonly WebApplication _app;
    private readonly Dictionary<string, Account> _users = new();
    private readonly Dictionary<string, Account> _tokens = new();
    private readonly Dictionary<string, Account> _refreshTokens = new();
    private readonly Dictionary<string, ulong> _publicIds = new();
    private readonly Dictionary<int, string> _crmPasswords = new();
    private int _lastPersonId;
    private int _lastRequestId;
    private ulong _lastPublicId = 100000000;

    public string Host { get; }
    public int Port { get; private set; }
    public Dictionary<int, CompModel> Comps { get; } = new();
    public List<int> EndedSessions { get; } = new();
    public List<(int PersonId, int RequestId, string Text)> Requests { get; } = new();
    public List<CompMessageModel> Messages { get; } = new();

    private ApiServer(string host, int port, X509Certificate2 certificate)
    {
        Host = host;
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Parse(host), port, l => l.UseHttps(certificate)));
        // The clients read some replies case-sensitively, with the names as the models write them.
        builder.Services.Configure<JsonOptions>(o => o.SerializerOptions.PropertyNamingPolicy = null);
        _app = builder.Build();

        _app.MapPost("/api/Users/register", (UserModel model, HttpContext http) => Register(model, http));
        _app.MapPost("/api/Users/authenticate", (UserModel model, HttpContext http) => Authenticate(model, http));
        _app.MapPost("/api/Users/refresh-token", RefreshToken);
        _app.MapPost("/api/Comp/CompSync", (CompModel model, HttpContext http) => Authorized(http, user => CompSync(user, model)));
        _app.MapPost("/api/Comp/EndSession", (CompModel model, HttpContext http) => Authorized(http, user => EndSession(user, model)));
        _app.MapPost("/api/Comp/SendMessage", (CompMessageModel model, HttpContext http) => Authorized(http, user => Store(Messages, model)));
        _app.MapPost("/api/Request/Add", (MobileRequestSendModel model, HttpContext http) => Authorized(http, user => AddRequest(model)));
        _app.MapPost("/api/Org/GetCRMConfiguration", (HttpContext http) => Authorized(http, GetCRMConfiguration));
        _app.MapPost("/api/id/getpublicid", GetPublicId);
        _app.MapPost("/api/id/checkpublicid", (CheckPublicIdRequestModel model) =>
        {
            lock (_sync) return Results.Ok(new CheckPublicIdResponseModel { Exists = _publicIds.ContainsValue(model.PublicID) });
        });
    }

    /// <summary>Starts listening on host:port (port 0 takes a free one, see Port).</summary>
    public static async Task<ApiServer> StartAsync(string host, int port, X509Certificate2 certificate)
    {
        var server = new ApiServer(host, port, certificate);
        await server._app.StartAsync();
        server.Port = new Uri(server._app.Urls.First()).Port;
        return server;
    }

    /// <summary>
    /// The servers program's start: the address, port and certificate files come from the
    /// environment (SNITCH_API_HOST, SNITCH_API_PORT, SNITCH_API_CERT, SNITCH_API_KEY).
    /// </summary>
    public static Task<ApiServer> StartFromEnvironment()
    {
        var certificate = X509Certificate2.CreateFromPemFile(Setting("SNITCH_API_CERT", "api-cert.pem"), Setting("SNITCH_API_KEY", "api-key.pem"));
        return StartAsync(Setting("SNITCH_API_HOST", "127.0.0.1"), int.Parse(Setting("SNITCH_API_PORT", "17443")), certificate);
    }

    public static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : fallback;

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();

    private IResult Register(UserModel model, HttpContext http)
    {
        lock (_sync)
        {
            if (string.IsNullOrEmpty(model.Username) || string.IsNullOrEmpty(model.Password))
                return Results.BadRequest(new { message = "Username and password are required" });
            if (_users.ContainsKey(model.Username))
                return Results.BadRequest(new { message = "Username '" + model.Username + "' is already taken" });
            var user = new Account
            {
                Id = _users.Count + 1, Username = model.Username, Password = model.Password,
                OrgId = model.OrgId == 0 ? 1 : model.OrgId, ClientId = model.ClientId == 0 ? 1 : model.ClientId, PersonId = ++_lastPersonId
            };
            _users[user.Username] = user;
            return SignedIn(user, http);
        }
    }

    private IResult Authenticate(UserModel model, HttpContext http)
    {
        lock (_sync)
        {
            if (model.Username == null || !_users.TryGetValue(model.Username, out var user) || user.Password != model.Password)
                return Results.BadRequest(new { message = "Username or password is incorrect" });
            return SignedIn(user, http);
        }
    }

    private IResult RefreshToken(HttpContext http)
    {
        lock (_sync)
        {
            var refreshToken = http.Request.Cookies["refreshToken"];
            if (refreshToken == null || !_refreshTokens.Remove(refreshToken, out var user))
                return Results.Unauthorized();
            return SignedIn(user, http);
        }
    }

    /// <summary>A new token in the reply and a new refresh token in the refreshtoken cookie.</summary>
    private IResult SignedIn(Account user, HttpContext http)
    {
        var token = NewSecret();
        var refreshToken = NewSecret();
        _tokens[token] = user;
        _refreshTokens[refreshToken] = user;
        http.Response.Cookies.Append("refreshtoken", refreshToken, new CookieOptions { HttpOnly = true, Secure = true, Path = "/" });
        return Results.Ok(new AuthenticateResponse
        {
            Id = user.Id, Username = user.Username, Token = token, OrgId = user.OrgId, ClientId = user.ClientId, PersonId = user.PersonId
        });
    }

    private static string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));

    /// <summary>Runs the handler for the account of the token in the Authorization header, else 401.</summary>
    private IResult Authorized(HttpContext http, Func<Account, IResult> handler)
    {
        lock (_sync)
        {
            var token = http.Request.Headers.Authorization.ToString();
            return _tokens.TryGetValue(token, out var user) ? handler(user) : Results.Unauthorized();
        }
    }

    /// <summary>
    /// Finds the computer by its CompId, else by its hardware id (then its ids are restored), else
    /// adds it; keeps what was sent and answers with the ids.
    /// </summary>
    private IResult CompSync(Account user, CompModel model)
    {
        var restored = false;
        if (!Comps.TryGetValue(model.CompId, out var comp) || comp.OrgId != user.OrgId)
        {
            comp = Comps.Values.FirstOrDefault(c => c.OrgId == user.OrgId && c.HardwareId == model.HardwareId);
            restored = comp != null;
            comp ??= new CompModel { CompId = Comps.Count + 1, OrgId = user.OrgId, ClientId = user.ClientId };
        }
        model.CompId = comp.CompId;
        model.OrgId = comp.OrgId;
        model.ClientId = comp.ClientId;
        if (model.PublicId == 0 || model.PublicId == NoPublicId)
            model.PublicId = comp.PublicId != 0 ? comp.PublicId : (int)++_lastPublicId;
        Comps[comp.CompId] = model;
        return Results.Ok(new CompResponseModel
        {
            orgId = model.OrgId, clientId = model.ClientId, compId = model.CompId, publicId = model.PublicId, name = model.Name, Restored = restored
        });
    }

    private IResult EndSession(Account user, CompModel model)
    {
        if (!Comps.TryGetValue(model.CompId, out var comp) || comp.OrgId != user.OrgId)
            return Results.NotFound();
        EndedSessions.Add(comp.CompId);
        return Results.Ok();
    }

    private static IResult Store<T>(List<T> list, T item)
    {
        list.Add(item);
        return Results.Ok();
    }

    private IResult AddRequest(MobileRequestSendModel model)
    {
        if (string.IsNullOrWhiteSpace(model.Text))
            return Results.Ok(new RequestResponseModel { Ok = false, Message = new List<string> { "The request has no text" } });
        var personId = model.mobilePersonModel?.PersonId is > 0 and var id ? id : ++_lastPersonId;
        Requests.Add((personId, ++_lastRequestId, model.Text));
        return Results.Ok(new RequestResponseModel
        {
            Ok = true, PersonId = personId, RequestId = _lastRequestId, Message = new List<string> { "Request " + _lastRequestId + " added" }
        });
    }

    /// <summary>
    /// The organisation's CRM settings, encrypted as the client's files are; Ipadress and Port name
    /// the local API, which is this server too.
    /// </summary>
    private IResult GetCRMConfiguration(Account user)
    {
        if (!_crmPasswords.TryGetValue(user.OrgId, out var password))
            _crmPasswords[user.OrgId] = password = NewSecret();
        var crm = $"https://{Host}:{Port}/crm/{user.OrgId}";
        var json = JsonSerializer.Serialize(new
        {
            ConnectionString = crm, Username = "org" + user.OrgId, Password = password, SameNetwork = true,
            LocalConnectionString = crm, Ipadress = Host, Port = Port.ToString()
        });
        return Results.Text(Encrypt(json), "text/plain");
    }

    public static string Encrypt(string text) =>
        Encryptor.Shifrovka(text, "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 2, "IV_PLACEHOLDER16", 256);

    /// <summary>One public id per device id, kept for good.</summary>
    private IResult GetPublicId(PublicIdRequestModel model)
    {
        if (string.IsNullOrEmpty(model.DeviceId))
            return Results.BadRequest(new { message = "DeviceId is required" });
        lock (_sync)
        {
            if (!_publicIds.TryGetValue(model.DeviceId, out var publicId))
                _publicIds[model.DeviceId] = publicId = ++_lastPublicId;
            return Results.Ok(new PublicIdResponseModel { PublicId = publicId, Guid = model.Guid });
        }
    }
}
