// Stand-in for the organisation's HTTPS API server (sign-in, comp, request, message, monitoring, org,
// id), written from the calls of the clients in src/Api. It keeps users, tokens, computers, public ids,
// requests, messages and reports (in memory, and in a state file when given one, so they outlive a
// restart), so each answer follows from what was sent before. HTTPS (one request per connection) with
// a certificate made on this machine (stubs/start.sh, or the tests), which the clients trust through
// SSL_CERT_FILE.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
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

    private static readonly JsonSerializerOptions ReadOptions = new() { PropertyNameCaseInsensitive = true };

    /// <summary>One request: its path, headers and body, and the cookie to set in the reply.</summary>
    public class Call
    {
        public string Path;
        public Dictionary<string, string> Headers = new(StringComparer.OrdinalIgnoreCase);
        public string Body;
        public string SetCookie;

        public T Read<T>() => JsonSerializer.Deserialize<T>(Body, ReadOptions);

        public string Cookie(string name) => Headers.GetValueOrDefault("Cookie", "").Split(';')
            .Select(c => c.Trim().Split('=', 2)).FirstOrDefault(c => c.Length == 2 && c[0] == name)?[1];
    }

    /// <summary>A reply; the clients read some case-sensitively, with the names the models write.</summary>
    public record Reply(int Status, string Body = "", string ContentType = "application/json")
    {
        public static Reply Json(object value, int status = 200) => new(status, JsonSerializer.Serialize(value));
    }

    public class Account
    {
        public long Id { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public int OrgId { get; set; }
        public int ClientId { get; set; }
        public int PersonId { get; set; }
    }

    public record SupportRequest(int PersonId, int RequestId, string Text);

    /// <summary>All that the server keeps; tokens name their user.</summary>
    public class State
    {
        public Dictionary<string, Account> Users { get; set; } = new();
        public Dictionary<string, string> Tokens { get; set; } = new();
        public Dictionary<string, string> RefreshTokens { get; set; } = new();
        public Dictionary<string, ulong> PublicIds { get; set; } = new();
        public Dictionary<int, string> CrmPasswords { get; set; } = new();
        public int LastPersonId { get; set; }
        public int LastRequestId { get; set; }
        public ulong LastPublicId { get; set; } = 100000000;
        public Dictionary<int, CompModel> Comps { get; set; } = new();
        public List<SupportRequest> Requests { get; set; } = new();
        public List<CompMessageModel> Messages { get; set; } = new();
        /// <summary>The LanteTia tasks' reports (MonitoringInformationModel JSON), as sent.</summary>
        public List<string> Monitoring { get; set; } = new();
    }

    private readonly object _sync = new();
    private readonly TcpListener _listener;
    private readonly X509Certificate2 _certificate;
    private readonly string _stateFile;

    public string Host { get; }
    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
    /// <summary>The POST handlers by path (matched ignoring case); another stand-in may add its own.</summary>
    public Dictionary<string, Func<Call, Reply>> Routes { get; } = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>The paths of the requests received, in order.</summary>
    public List<string> Paths { get; } = new();
    /// <summary>Kept in the state file, when one is given, so that it outlives a restart.</summary>
    public State Data { get; }

    /// <summary>Starts listening on host:port (port 0 takes a free one, see Port).</summary>
    public ApiServer(string host, int port, X509Certificate2 certificate, string stateFile = null)
    {
        Host = host;
        _certificate = certificate;
        _stateFile = stateFile;
        Data = stateFile != null && File.Exists(stateFile) ? JsonSerializer.Deserialize<State>(File.ReadAllText(stateFile)) : new State();
        Routes["/api/Users/register"] = call => Register(call.Read<UserModel>(), call);
        Routes["/api/Users/authenticate"] = call => Authenticate(call.Read<UserModel>(), call);
        Routes["/api/Users/refresh-token"] = RefreshToken;
        Routes["/api/Comp/CompSync"] = call => Authorized(call, user => CompSync(user, call.Read<CompModel>()));
        Routes["/api/Comp/EndSession"] = call => Authorized(call, user => EndSession(user, call.Read<CompModel>()));
        Routes["/api/Comp/SendMessage"] = call => Authorized(call, user => Store(Data.Messages, call.Read<CompMessageModel>()));
        Routes["/api/Comp/SendMonitoringInformation"] = call => Authorized(call, user => Store(Data.Monitoring, call.Body));
        Routes["/api/Request/Add"] = call => Authorized(call, user => AddRequest(call.Read<MobileRequestSendModel>()));
        Routes["/api/Org/GetCRMConfiguration"] = call => Authorized(call, GetCRMConfiguration);
        Routes["/api/id/getpublicid"] = call => GetPublicId(call.Read<PublicIdRequestModel>());
        Routes["/api/id/checkpublicid"] = call => CheckPublicId(call.Read<CheckPublicIdRequestModel>().PublicID);
        _listener = new TcpListener(IPAddress.Parse(host), port);
        _listener.Start();
        _ = AcceptAll();
    }

    /// <summary>
    /// The servers program's start: the address, port and certificate files come from the
    /// environment (SNITCH_API_HOST, SNITCH_API_PORT, SNITCH_API_CERT, SNITCH_API_KEY), and so does
    /// the state file (SNITCH_API_STATE).
    /// </summary>
    public static ApiServer StartFromEnvironment()
    {
        var certificate = X509Certificate2.CreateFromPemFile(Setting("SNITCH_API_CERT", "api-cert.pem"), Setting("SNITCH_API_KEY", "api-key.pem"));
        var server = new ApiServer(Setting("SNITCH_API_HOST", "127.0.0.1"), int.Parse(Setting("SNITCH_API_PORT", "17443")), certificate,
            Setting("SNITCH_API_STATE", "api-state.json"));
        Console.WriteLine($"API server on https://{server.Host}:{server.Port}");
        return server;
    }

    private static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : fallback;

    public ValueTask DisposeAsync()
    {
        _listener.Stop();
        return ValueTask.CompletedTask;
    }

    private async Task AcceptAll()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync();
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (SocketException)
            {
                return;
            }
            _ = Serve(client);
        }
    }

    private async Task Serve(TcpClient client)
    {
        using (client)
        using (var ssl = new SslStream(client.GetStream()))
        {
            try
            {
                await ssl.AuthenticateAsServerAsync(_certificate);
                var head = new StringBuilder();
                var one = new byte[1];
                while (!head.ToString().EndsWith("\r\n\r\n") && await ssl.ReadAsync(one) == 1)
                    head.Append((char)one[0]);
                var lines = head.ToString().Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
                var call = new Call { Path = lines[0].Split(' ')[1] };
                foreach (var pair in lines.Skip(1).Select(l => l.Split(':', 2)))
                    call.Headers[pair[0].Trim()] = pair[1].Trim();
                if (call.Headers.GetValueOrDefault("Expect", "").Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                    await ssl.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                var body = new byte[int.Parse(call.Headers.GetValueOrDefault("Content-Length", "0"))];
                await ssl.ReadExactlyAsync(body);
                call.Body = Encoding.UTF8.GetString(body);

                Reply reply;
                lock (_sync)
                {
                    Paths.Add(call.Path);
                    reply = Routes.TryGetValue(call.Path, out var route) ? Handle(route, call) : new Reply(404);
                    if (_stateFile != null)
                        File.WriteAllText(_stateFile, JsonSerializer.Serialize(Data));
                }
                var content = Encoding.UTF8.GetBytes(reply.Body);
                var cookie = call.SetCookie == null ? "" : $"Set-Cookie: {call.SetCookie}; path=/; secure; httponly\r\n";
                await ssl.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 {reply.Status} {(HttpStatusCode)reply.Status}\r\n" +
                    $"Content-Type: {reply.ContentType}; charset=utf-8\r\nContent-Length: {content.Length}\r\n{cookie}Connection: close\r\n\r\n"));
                await ssl.WriteAsync(content);
            }
            catch (Exception ex) when (ex is IOException or SocketException or System.Security.Authentication.AuthenticationException)
            {
                // The client went away; nothing to answer.
            }
        }
    }

    /// <summary>A body the handler can't read, or none, is a bad request.</summary>
    private static Reply Handle(Func<Call, Reply> route, Call call)
    {
        try
        {
            return route(call);
        }
        catch (Exception ex) when (ex is JsonException or NullReferenceException)
        {
            return Reply.Json(new { message = ex.Message }, 400);
        }
    }

    private Reply Register(UserModel model, Call call)
    {
        if (string.IsNullOrEmpty(model?.Username) || string.IsNullOrEmpty(model.Password))
            return Reply.Json(new { message = "Username and password are required" }, 400);
        if (Data.Users.ContainsKey(model.Username))
            return Reply.Json(new { message = "Username '" + model.Username + "' is already taken" }, 400);
        var user = new Account
        {
            Id = Data.Users.Count + 1, Username = model.Username, Password = model.Password,
            OrgId = model.OrgId == 0 ? 1 : model.OrgId, ClientId = model.ClientId == 0 ? 1 : model.ClientId, PersonId = ++Data.LastPersonId
        };
        Data.Users[user.Username] = user;
        return SignedIn(user, call);
    }

    private Reply Authenticate(UserModel model, Call call)
    {
        if (model?.Username == null || !Data.Users.TryGetValue(model.Username, out var user) || user.Password != model.Password)
            return Reply.Json(new { message = "Username or password is incorrect" }, 400);
        return SignedIn(user, call);
    }

    /// <summary>The refresh token comes in the refreshToken cookie and is good once.</summary>
    private Reply RefreshToken(Call call)
    {
        var refreshToken = call.Cookie("refreshToken");
        if (refreshToken == null || !Data.RefreshTokens.Remove(refreshToken, out var username))
            return Reply.Json(new { message = "Invalid token" }, 401);
        return SignedIn(Data.Users[username], call);
    }

    /// <summary>A new token in the reply and a new refresh token in the refreshtoken cookie.</summary>
    private Reply SignedIn(Account user, Call call)
    {
        var token = NewSecret();
        var refreshToken = NewSecret();
        Data.Tokens[token] = user.Username;
        Data.RefreshTokens[refreshToken] = user.Username;
        call.SetCookie = "refreshtoken=" + refreshToken;
        return Reply.Json(new AuthenticateResponse
        {
            Id = user.Id, Username = user.Username, Token = token, OrgId = user.OrgId, ClientId = user.ClientId, PersonId = user.PersonId
        });
    }

    private static string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));

    /// <summary>Runs the handler for the account of the token in the Authorization header, else 401.</summary>
    private Reply Authorized(Call call, Func<Account, Reply> handler) =>
        Data.Tokens.TryGetValue(call.Headers.GetValueOrDefault("Authorization", ""), out var username) ? handler(Data.Users[username]) : Reply.Json(new { message = "Unauthorized" }, 401);

    /// <summary>
    /// Finds the computer by its CompId, else by its hardware id (then its ids are restored), else
    /// adds it; keeps what was sent and answers with the ids.
    /// </summary>
    private Reply CompSync(Account user, CompModel model)
    {
        var restored = false;
        if (!Data.Comps.TryGetValue(model.CompId, out var comp) || comp.OrgId != user.OrgId)
        {
            comp = Data.Comps.Values.FirstOrDefault(c => c.OrgId == user.OrgId && c.HardwareId == model.HardwareId);
            restored = comp != null;
            comp ??= new CompModel { CompId = Data.Comps.Count + 1, OrgId = user.OrgId, ClientId = user.ClientId };
        }
        model.CompId = comp.CompId;
        model.OrgId = comp.OrgId;
        model.ClientId = comp.ClientId;
        if (model.PublicId == 0 || model.PublicId == NoPublicId)
            model.PublicId = comp.PublicId != 0 ? comp.PublicId : (int)++Data.LastPublicId;
        Data.Comps[comp.CompId] = model;
        return Reply.Json(new CompResponseModel
        {
            orgId = model.OrgId, clientId = model.ClientId, compId = model.CompId, publicId = model.PublicId, name = model.Name, Restored = restored
        });
    }

    private Reply EndSession(Account user, CompModel model) =>
        Data.Comps.TryGetValue(model.CompId, out var comp) && comp.OrgId == user.OrgId ? new Reply(200) : new Reply(404);

    private static Reply Store<T>(List<T> list, T item)
    {
        list.Add(item);
        return new Reply(200);
    }

    private Reply AddRequest(MobileRequestSendModel model)
    {
        if (string.IsNullOrWhiteSpace(model.Text))
            return Reply.Json(new RequestResponseModel { Ok = false, Message = new List<string> { "The request has no text" } });
        var personId = model.mobilePersonModel?.PersonId is > 0 and var id ? id : ++Data.LastPersonId;
        Data.Requests.Add(new SupportRequest(personId, ++Data.LastRequestId, model.Text));
        return Reply.Json(new RequestResponseModel
        {
            Ok = true, PersonId = personId, RequestId = Data.LastRequestId, Message = new List<string> { "Request " + Data.LastRequestId + " added" }
        });
    }

    /// <summary>
    /// The organisation's CRM settings, encrypted as the client's files are; Ipadress and Port name
    /// the local API, which is this server too.
    /// </summary>
    private Reply GetCRMConfiguration(Account user)
    {
        if (!Data.CrmPasswords.TryGetValue(user.OrgId, out var password))
            Data.CrmPasswords[user.OrgId] = password = NewSecret();
        var crm = $"https://{Host}:{Port}/crm/{user.OrgId}";
        var json = JsonSerializer.Serialize(new
        {
            ConnectionString = crm, Username = "org" + user.OrgId, Password = password, SameNetwork = true,
            LocalConnectionString = crm, Ipadress = Host, Port = Port.ToString()
        });
        return new Reply(200, Encryptor.Shifrovka(json, "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 2, "IV_PLACEHOLDER16", 256), "text/plain");
    }

    /// <summary>An id exists once given to a device or a computer.</summary>
    private Reply CheckPublicId(ulong publicId) => Reply.Json(new CheckPublicIdResponseModel
    {
        Exists = Data.PublicIds.ContainsValue(publicId) || Data.Comps.Values.Any(c => (ulong)c.PublicId == publicId)
    });

    /// <summary>One public id per device id, kept for good.</summary>
    private Reply GetPublicId(PublicIdRequestModel model)
    {
        if (string.IsNullOrEmpty(model?.DeviceId))
            return Reply.Json(new { message = "DeviceId is required" }, 400);
        if (!Data.PublicIds.TryGetValue(model.DeviceId, out var publicId))
            Data.PublicIds[model.DeviceId] = publicId = ++Data.LastPublicId;
        return Reply.Json(new PublicIdResponseModel { PublicId = publicId, Guid = model.Guid });
    }
}
