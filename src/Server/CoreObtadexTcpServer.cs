/*
 * A two-way framed request/response engine over TCP that runs either as a listening server or as a
 * reconnecting client. Every message is a serialized WebRequest sent as a two-byte length and then
 * the body. A caller that wants an answer registers a completion source under the request id in
 * DictionaryResponseTask and then sends. The peer handles the request and sends back a
 * ResponseRequest carrying that id, which completes the waiting source. Sends are serialized by
 * _sendLock. The client receive loop and socket replacement share _receiveLock, and the server
 * side caps clients with a semaphore plus a pool of receive args.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using BinaryPack;
using DynamicData.Kernel;
using Microsoft.Extensions.Logging;
using Snitch.Client.Events.Args;
using Snitch.Client.Events.Handlers;
using Snitch.Core;
using Snitch.Core.Abstractions;
using Snitch.Core.Abstractions.Server;
using Snitch.Core.Utilities;
using Snitch.Core.Web;
using Snitch.Core.Web.Request;
using Snitch.Core.Web.Response;
using Snitch.Server.Events.Handlers;
using WebRequest = Snitch.Core.Web.WebRequest;
using WebResponse = Snitch.Core.Web.WebResponse;

namespace Snitch.Server;

public abstract class CoreObtadexTcpServer
{
    /// <summary>
    /// When true, GetResponseAndSend logs the type of every incoming request at Information level.
    /// </summary>
    protected bool DetailedLogs;
    private byte[] _serverBuffer;
    protected Socket Socket;

    /// <summary>
    /// Created in StartInServerMode before Init runs; Init asks it to hand a buffer region to each
    /// pooled receive args.
    /// </summary>
    private BufferManager BufferManager;

    // each SocketAsyncEventArg object add 2 buffer size long
    // FYI: by default, Windows Sockets pre-allocates 2 outstanding buffers for overlapped receives when a TCP socket is connected.
    // They switch between them. So, receive buffer post instead of 1, 2 time. 
    // This buffer follows to the asynchronous socket operations.
    private const int opsToPreAlloc = 2;

    /// <summary>
    /// Holds one receive args per allowed connection; ProcessAccept pops one per client and
    /// CloseClientSocket pushes it back.
    /// </summary>
    private SocketAsyncEventArgsPool ReadWritePool;
    public ulong totalBytesRead;
    /// <summary>
    /// Changed only through Interlocked in ProcessAccept and CloseClientSocket; the log lines read
    /// it without a lock, so a logged count can be slightly stale.
    /// </summary>
    public int numConnectedSockets;

    /// <summary>
    /// Counting semaphore sized to MaxSimultaneousConnections: StartAccept takes a slot before each
    /// accept and CloseClientSocket returns it, so once every slot is taken, accepting blocks until
    /// a client closes.
    /// </summary>
    private Semaphore
        maxNumberAcceptedClients;

    /// <summary>
    /// The lock covers only reading or swapping the array reference, not the bytes inside the
    /// array.
    /// </summary>
    private byte[] ServerBuffer
    {
        get
        {
            lock (ServerBufferLock)
            {
                return _serverBuffer;
            }
        }
        set
        {
            lock (ServerBufferLock)
            {
                _serverBuffer = value;
            }
        }
    }

    private readonly object ServerBufferLock = new();

    /// <summary>
    /// Maps a request id to the completion source of the caller waiting for its answer. Entries are
    /// added just before a send and removed after the answer, a timeout or a failed send; an answer
    /// whose id is absent is dropped.
    /// </summary>
    protected ConcurrentDictionary<Guid, TaskCompletionSource<byte[]>> DictionaryResponseTask = new();

    public event ClientConnectedEventHandler ClientConnected;
    public event ClientDisconnectedEventHandler ClientDisconnected;
    public event PingedEventHandler Pinged;

    protected ILogger Logger { get; set; }

    public Guid SessionId { get; protected set; }

    public bool InWork { get; set; }

    public bool IsConnected { get; protected set; }

    public DateTime LastPingTime { get; private protected set; }

    public event WorkSpaceEventHandler OnWorkSpaceAsync;
    public event ConnectedEventHandler OnConnectedAsync;
    public event DisconnectedEventHandler OnDisconnectedAsync;
    public IWebObtadexServerOptions Options { get; set; }
    public bool IsStarted { get; private protected set; }
    public int Port { get; private protected set; }

    /// <summary>
    /// Dispatches on the numeric request type. Only ping and speed test are handled here; any other
    /// type throws, and GetResponse turns that exception into a failed response, so overrides are
    /// where further types get handled.
    /// </summary>
    public virtual async Task<WebResponse> ManageRequest(WebRequest webRequest, Socket socket)
    {
        switch (webRequest.Type)
        {
            case (int)RequestMarkEnum.PingRequest:
                return ManagePingRequest();
            case (int)RequestMarkEnum.SpeedTestRequest:
                return ManageSpeedTestRequest(BinaryConverter.Deserialize<SpeedTestRequest>(webRequest.Data));
            default:
                throw new Exception($"Can't initialize request for: {webRequest.Type}");
        }
    }

    /// <summary>
    /// The answer carries a default PingResponse; a non-empty ErrorString in it is what PingAsync
    /// treats as a remote failure.
    /// </summary>
    protected virtual WebResponse ManagePingRequest()
    {
        PingResponse pingResponse = new();

        return new WebResponse
        {
            Data = BinaryConverter.Serialize(pingResponse)
        };
    }

    /// <summary>
    /// Completes the wait of the caller that sent CallingRequestId. If that caller has already
    /// timed out and removed its entry, the answer is discarded. A second answer for the same id
    /// finds the task completed and is skipped, and any exception from completing is swallowed.
    /// </summary>
    private void ManageResponseRequest(byte[] requestData, Guid CallingRequestId)
    {
        try
        {
            if (DictionaryResponseTask.TryGetValue(CallingRequestId, out var taskCompletionSource) &&
                !taskCompletionSource.Task.IsCompleted)
            {
                taskCompletionSource.SetResult(requestData);
            }
        }
        catch (Exception)
        {
        }
    }

    protected virtual WebResponse ManageSpeedTestRequest(SpeedTestRequest request)
    {
        SpeedTestResponse response = new();
        try
        {
            // Echoes the request payload unchanged; SpeedTestAsync compares the echo byte for byte
            // to detect corruption.
            response.data = request.data;
            response.Ok = true;
        }
        catch (Exception e)
        {
            Logger.LogWarning("ManageSpeedTestRequest Fail: " + e.Message + " StackTrace:" + e.StackTrace);
            response.Ok = false;
            response.ErrorString = e.Message;
        }

        return new WebResponse
        {
            Data = BinaryConverter.Serialize(response)
        };
    }

    /// <summary>
    /// Must run after BufferManager and ReadWritePool exist, which StartInServerMode ensures. Each
    /// pooled args gets its own SocketToken and routes completions to IO_Completed.
    /// </summary>
    public void Init()
    {
        BufferManager.InitBuffer();

        SocketAsyncEventArgs readWriteEventArg;

        for (var i = 0; i < Options.MaxSimultaneousConnections; i ++)
        {
            readWriteEventArg = new SocketAsyncEventArgs();
            readWriteEventArg.Completed += IO_Completed;
            readWriteEventArg.UserToken = new SocketToken();

            // Assigns this args its own slice of the shared buffer, so receives from different
            // clients do not overwrite each other.
            BufferManager.SetBuffer(readWriteEventArg);

            // add SocketAsyncEventArg to the pool
            ReadWritePool.Push(readWriteEventArg);
        }
    }

    public void StartInServerMode()
    {
        try
        {
            // Sets the spin length used by BusyWait to 50 microseconds; see InitialBusyWaiter.
            InitialBusyWaiter(50);

            if (IsStarted)
            {
                throw new Exception("Server already started");
            }

            IsStarted = true;

            Logger.LogTrace("Server starting...");

            // The pool is sized by the product of the two preallocation counts and the connection
            // limit, with opsToPreAlloc passed as the second argument.
            BufferManager = new BufferManager(opsToPreAlloc * Options.MaxSimultaneousConnections * Options.opsToPreAlloc,
                opsToPreAlloc);
            ReadWritePool = new SocketAsyncEventArgsPool(Options.MaxSimultaneousConnections);
            // accept up to specified # of simultaneous connections.
            maxNumberAcceptedClients = new Semaphore(Options.MaxSimultaneousConnections,
                Options.MaxSimultaneousConnections);

            Init();

            // An IPv6 socket with IPv6Only turned off below is dual-mode, so IPv4 clients are
            // accepted as IPv4-mapped addresses on the same listener.
            Socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);

            // boost the performance for high rates of connections per second
            Socket.ReceiveBufferSize = Options.ReceiveBufferSize;
            // The send buffer size is taken from ReceiveBufferSize as well; the options shown have
            // no separate send size.
            Socket.SendBufferSize = Options.ReceiveBufferSize;
            Socket.SendTimeout = (int)Options.SendTimeout.TotalMilliseconds;

            Socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);

            // SetIPProtectionLevel is only called on Windows.
            if (OperatingSystem.IsWindows()) Socket.SetIPProtectionLevel(IPProtectionLevel.Unrestricted);

            Socket.Bind(new IPEndPoint(IPAddress.IPv6Any, Options.ServerPort));

            // Reads back the bound port, so a ServerPort of 0, which lets the OS pick a free port,
            // is still reported correctly in Port.
            Port = (Socket.LocalEndPoint as IPEndPoint).Port;

            Socket.Listen(Options.ListenOrder);

            SocketAsyncEventArgs acceptEventArg = new();
            acceptEventArg.Completed += AcceptEventArg_Completed;

            // The accept loop can block in the semaphore wait, so it runs on the thread pool and
            // StartInServerMode returns once listening has begun.
            _ = Task.Run(() =>
            {
                StartAccept(acceptEventArg);
            });

            Logger.LogInformation("Server started");
        }
        catch (Exception e)
        {
            Logger.LogError(e, LoggerHelper.GetFailed(nameof(StartInServerMode)));
            throw;
        }
    }

    private Task ReceiveTask;

    /// <summary>
    ///     The function begins an asynchronous operation to accept an incoming connection attempt
    /// </summary>
    /// <param name="acceptEventArg"></param>
    public void StartAccept(SocketAsyncEventArgs acceptEventArg)
    {
        // Loops while accepts finish synchronously and handles them inline. Once AcceptAsync goes
        // pending, the method returns, and AcceptEventArg_Completed handles that client and calls
        // back in here.
        var willRaiseEvent = false;

        while (!willRaiseEvent)
        {
            // Blocks while MaxSimultaneousConnections clients are open; CloseClientSocket releases
            // a slot.
            maxNumberAcceptedClients.WaitOne();

            // if there is no tokens, set the parameter of SocketAsyncEventArgs for accepting connections
            acceptEventArg.AcceptSocket = null;

            // A null or closed Socket means the server was disconnected or disposed, so accepting stops.
            var socket = Socket;
            if (socket == null)
            {
                return;
            }

            try
            {
                // The same args object is reused for every accept, which is why AcceptSocket is
                // reset to null on each pass; AcceptAsync needs it null or unbound.
                willRaiseEvent = socket.AcceptAsync(acceptEventArg);
            }
            catch (ObjectDisposedException)
            {
                return;
            }

            if (!willRaiseEvent)
            {
                ProcessAccept(acceptEventArg);
            }
        }
    }

    // a method which is called when an accept operation is completed
    private void AcceptEventArg_Completed(object sender, SocketAsyncEventArgs e)
    {
        // Handles the client first and then re-enters StartAccept with the same args, which takes
        // a new semaphore slot for the next accept.
        ProcessAccept(e);

        StartAccept(e);
    }

    /// <summary>
    ///     Starting receiving data from the client and sending handled data to the client
    /// </summary>
    private async void ProcessAccept(SocketAsyncEventArgs e)
    {
        // adding one client to a client counter
        Interlocked.Increment(ref numConnectedSockets);

        // The args popped next come from the pool filled by Init; with the semaphore limiting
        // accepts to the pool size, a free args is there for each accepted client.
        Logger.LogDebug("Client connection accepted. There are {0} clients connected to the server", numConnectedSockets);

        // allocate a the SocketAsyncEventArgs object from the pool
        var readEventArgs = ReadWritePool.Pop();
        ((SocketToken)readEventArgs.UserToken).Socket = e.AcceptSocket;

        // The token is already bound to the null socket when this returns, and no receive is
        // posted.
        if (e.AcceptSocket == null)
        {
            return;
        }

        // post receive only (buffer changed in event "ReceiveAsync")
        var willRaiseEvent = e.AcceptSocket.ReceiveAsync(readEventArgs);

        // A receive that finished synchronously raises no Completed event, so it is processed
        // here; otherwise IO_Completed handles it.
        if (!willRaiseEvent)
        {
            ProcessReceive(readEventArgs);
        }
    }

    /// <summary>
    ///     Reading all data from the client.
    ///     There is a protect function in case of a disconnect of the client while reading data
    /// </summary>
    private async Task ProcessReceive(SocketAsyncEventArgs e)
    {
        // Each round on a pooled args reads one frame: the args receive delivers the two-byte
        // length prefix, and the body is read separately.
        var token = (SocketToken)e.UserToken;

        // check if the remote host closed the connection
        if (e is { BytesTransferred: 2, SocketError: SocketError.Success })
        {
            try
            {
                // Reads the prefix as an unsigned 16-bit value in host byte order, matching how
                // SendPacket writes it; for example, bytes 0x10 0x00 on a little-endian machine
                // give 16, so 16 body bytes are read next.
                var requestSize = BitConverter.ToUInt16(e.Buffer, e.Offset);
                // A prefix of 0 yields an empty array; ProcessingRequest then logs "Request bytes:
                // 0" and drops it.
                var requestBytes = new byte[requestSize];

                // The body is read straight from the socket, outside the pooled args, into an
                // array sized by the prefix, until all of it has come, however many segments it
                // arrives in.
                await new NetworkStream(token.Socket, false).ReadExactlyAsync(requestBytes);

                // Handling runs on the thread pool so the next frame can be read while this
                // request is being answered.
                _ = Task.Run(() => ProcessingRequest(requestBytes, token.Socket));

                // Despite its name, ProcessSend only posts the next receive on this args when the
                // last operation succeeded; no data is sent here.
                ProcessSend(e);
            }
            catch (Exception ex)
            {
                // A failed or cut-off body read closes the client, which returns its args and
                // semaphore slot.
                Logger.LogError("ProcessReceive fail: " + ex.Message);
                CloseClientSocket(e);
            }
        }

        // if client disconnect => ps: bytes 0 anyway
        else
        {
            // Any receive that is not exactly two bytes with success, including zero bytes when
            // the client closes, ends the connection.
            CloseClientSocket(e);
        }
    }

    /// <summary>
    /// Completion handler for the pooled args; accept completions go to AcceptEventArg_Completed
    /// instead.
    /// </summary>
    private async void IO_Completed(object sender, SocketAsyncEventArgs e)
    {
        // determine which type of operation just finished and call the associated handler
        switch (e.LastOperation)
        {
            case SocketAsyncOperation.Receive:
                await ProcessReceive(e);
                break;
            case SocketAsyncOperation.Send:
                ProcessSend(e);
                break;
            default:
                CloseClientSocket(e);
                break;
        }
    }

    /// <summary>
    /// Called after a frame has been read; it posts the next two-byte receive on the same args, or
    /// closes the client when the last operation reported an error.
    /// </summary>
    private async void ProcessSend(SocketAsyncEventArgs e)
    {
        if (e.SocketError == SocketError.Success)
        {
            var token = (SocketToken)e.UserToken;

            // read the next block of data send from the client
            var willRaiseEvent = token.Socket.ReceiveAsync(e);

            // A synchronous completion is handled inline, which then posts the following receive
            // from within ProcessReceive.
            if (!willRaiseEvent)
            {
                await ProcessReceive(e);
            }
        }
        else
        {
            CloseClientSocket(e);
        }
    }

    /// <summary>
    /// Tears down one client and returns its resources: the args to the pool, one slot to the
    /// semaphore, and one off the counter. A token with no socket returns early, so a second close
    /// of the same args does not release twice.
    /// </summary>
    public void CloseClientSocket(SocketAsyncEventArgs e)
    {
        var token = e.UserToken as SocketToken;

        // close the socket by closing all socket that've been created
        // maybe it's overkill, but let it be

        if (token?.Socket == null)
        {
            return;
        }

        try
        {
            // Shutting down the send side first lets the peer see an orderly end of stream before
            // the socket is closed; a SocketException from a peer that is already gone is ignored.
            if (token.Socket.Connected)
            {
                token.Socket.Shutdown(SocketShutdown.Send);
            }
        }
        catch (SocketException)
        {
        }
        catch (ObjectDisposedException)
        {
            // An already disposed socket clears the token and returns before the counter, pool and
            // semaphore are touched.
            token.Socket = null;
            return;
        }
        finally
        {
            try
            {
                token.Socket?.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                token.Socket?.Dispose();
            }
        }

        // The token is cleared before the args goes back to the pool; ProcessAccept sets a fresh
        // socket on it when the args is reused.
        token.Socket = null;

        Interlocked.Decrement(ref numConnectedSockets);

        ReadWritePool.Push(e);

        // Frees a slot so a StartAccept blocked in WaitOne can accept the next client.
        maxNumberAcceptedClients.Release();

        Logger.LogDebug("A client has been disconnected from the server. There are {0} clients connected to the server", numConnectedSockets);
    }

    /// <summary>
    /// A Begin/EndAccept accept path that reads raw receives through ProcessReceive(e, socket)
    /// instead of the framed pooled path. BeginAccept is re-armed at the end, but a failed
    /// EndAccept returns first, so accepting stops on that path.
    /// </summary>
    private void ServerAcceptCallback(IAsyncResult asyncResult)
    {
        Socket clientSocket;
        try
        {
            if (Socket == null)
            {
                return;
            }

            clientSocket = Socket.EndAccept(asyncResult);
        }
        catch (Exception e)
        {
            Logger.LogError("ServerAcceptCallback: Error EndAccept - " + e.Message + " StackTrace:" + e.StackTrace);
            return;
        }

        try
        {
            //receive packets..
            var readEventArgs = new SocketAsyncEventArgs();
            // The args here is created fresh per client rather than taken from the pool.
            var willRaiseEvent = clientSocket.ReceiveAsync(readEventArgs);
            if (!willRaiseEvent)
            {
                _ = Task.Run(() => { ProcessReceive(readEventArgs, clientSocket); });
            }
        }
        catch (Exception e)
        {
            Logger.LogError("ServerAcceptCallback: Error while receiving data - " + e.Message + " StackTrace:" +
                            e.StackTrace);
            Logger.LogWarning("ServerAcceptCallback: Receiving data were ignored");
        }


        Socket.BeginAccept(ServerAcceptCallback, null);
    }

    /// <summary>
    /// Unlike the framed path, each completed receive is treated as one whole request: exactly
    /// BytesTransferred bytes are copied and deserialized, with no length prefix. Zero bytes or an
    /// error simply stops receiving on that socket.
    /// </summary>
    private void ProcessReceive(SocketAsyncEventArgs e, Socket socket)
    {
        if (e.BytesTransferred > 0 && e.SocketError == SocketError.Success)
        {
            // The copy is needed because the args buffer is reused by the next ReceiveAsync while
            // the request is still being handled.
            var requestBytes = new byte[e.BytesTransferred];
            Array.Copy(e.Buffer, e.Offset, requestBytes, 0, e.BytesTransferred);

            try
            {
                _ = Task.Run(async () => await ProcessingRequest(requestBytes, socket));

                //wait for next packet..
                var willRaiseEvent = socket.ReceiveAsync(e);
                if (!willRaiseEvent)
                {
                    // A synchronous completion is handled by recursing, so a long run of
                    // synchronous receives deepens the stack.
                    ProcessReceive(e, socket);
                }
            }
            catch (Exception x)
            {
                Logger.LogError("ProcessReceive fail: " + x.Message);
            }
        }
    }

    #region BeginReceive

    /// <summary>
    /// Per-client loop for a socket-owning reader: a two-byte length, then exactly that many body
    /// bytes, repeated until a receive returns 0, after which the finally block closes the socket.
    /// </summary>
    private async Task ProcessClient(Socket clientSocket)
    {
        var LenghtRequestBuffer = new byte[2];

        try
        {
            while (await clientSocket.ReceiveAsync(LenghtRequestBuffer, SocketFlags.None) > 0)
            {
                var requestSize = BitConverter.ToUInt16(LenghtRequestBuffer, 0);
                var RequestBuffer = new byte[requestSize];

                await new NetworkStream(clientSocket, false).ReadExactlyAsync(RequestBuffer);

                // Not awaited, so requests from one client can be handled concurrently and their
                // answers may go out in a different order.
                _ = ProcessingRequest(RequestBuffer, clientSocket);
            }
        }
        catch (SocketException e)
        {
            Logger.LogError("ProcessClient fail: " + e.Message + " StackTrace:" + e.StackTrace);
        }
        finally
        {
            clientSocket.Close();
        }
    }

    /// <summary>
    /// Receive callback for the BeginReceive path, which reads into the shared ServerBuffer and
    /// re-arms itself on the same socket after each chunk.
    /// </summary>
    private void ServerReceiveCallback(IAsyncResult asyncResult)
    {
        try
        {
            var currentSocket = (Socket)asyncResult.AsyncState;
            var bytesRead = 0;

            try
            {
                // An EndReceive failure closes the socket and returns without re-arming, ending
                // receives for that client.
                bytesRead = currentSocket.EndReceive(asyncResult);
                Logger.LogError("ServerReceiveCallback length: " + bytesRead);
            }
            catch (SocketException e)
            {
                Logger.LogError("ServerReceiveCallback EndReceive fail: " + e.Message + " StackTrace:" + e.StackTrace);
                currentSocket.Close();
                return;
            }

            // Copies out only the bytes read before the buffer is reused by the next BeginReceive;
            // a zero-byte read yields an empty array that ProcessingRequest logs and drops.
            var data = new byte[bytesRead];
            Array.Copy(ServerBuffer, data, bytesRead);

            Task.Run(async () => await ProcessingRequest(data, currentSocket));

            currentSocket.BeginReceive(ServerBuffer, 0, ServerBuffer.Length, SocketFlags.None,
                ServerReceiveCallback, currentSocket);
        }
        catch (Exception e)
        {
            Logger.LogError("ServerReceiveCallback BeginReceive fail: " + e.Message + " StackTrace:" + e.StackTrace);
        }
    }

    /// <summary>
    /// Shared entry point for all receive paths. It rejects empty input, deserializes a WebRequest,
    /// and answers or routes it. Every failure is logged and swallowed here, because callers start
    /// this task and do not await it.
    /// </summary>
    private protected async Task ProcessingRequest(byte[] requestBytes, Socket socket)
    {
        try
        {
            if (requestBytes.Length == 0)
            {
                throw new Exception("Request bytes: 0");
            }

            var webRequest = BinaryConverter.Deserialize<WebRequest>(requestBytes);

            if (webRequest == null)
            {
                throw new Exception("webRequest is null");
            }

            await GetResponseAndSend(webRequest, socket);

            // The request bytes are zeroed only three seconds after the response has gone out.
            await Task.Delay(3000);

            Array.Clear(requestBytes);

            requestBytes = null;
        }
        catch (Exception e)
        {
            Logger.LogError("ProcessingRequest GetResponse/SendTo fail: " + e.Message + " StackTrace:" + e.StackTrace);
        }
    }

    /// <summary>
    /// Incoming traffic takes one of two routes. A ResponseRequest answers one of this side's own
    /// requests and only completes the waiting caller, so an answer is never answered back.
    /// Anything else is handled and, when NeedAnswer is set, answered.
    /// </summary>
    private async Task GetResponseAndSend(WebRequest webRequest, Socket socket)
    {
        if (DetailedLogs)
        {
            Logger.LogInformation("New request: " + ((RequestMarkEnum)webRequest.Type).ToString());
        }

        // if this message request => send to client
        if (webRequest.Type == (int)RequestMarkEnum.ResponseRequest)
        {
            ManageResponseRequest(webRequest.Data, webRequest.RequestId);
            return;
        }

        var response = await GetResponse(webRequest, socket);

        if (response.NeedAnswer)
        {
            // The answer is sent as a ResponseRequest under the caller's request id, which is the
            // key the peer's DictionaryResponseTask lookup needs.
            await SendRequestAsyncNoResponse(socket, response.Data, (ushort)RequestMarkEnum.ResponseRequest, response.CallingRequestId);
        }
    }

    /// <summary>
    /// Never throws. Failures from ManageRequest become a failed response under the same request
    /// id, so the peer's waiting caller gets an error instead of waiting for its timeout.
    /// </summary>
    protected async Task<WebResponse> GetResponse(WebRequest webRequest, Socket socket)
    {
        try
        {
            var webResponse = await ManageRequest(webRequest, socket);
            // Stamps the incoming id on the response so GetResponseAndSend can reply under it.
            webResponse.CallingRequestId = webRequest.RequestId;

            return webResponse;
        }
        catch (Exception e)
        {
            Logger.LogError(e, e.Message);
            return WebResponse.GetFailed(e, webRequest.RequestId);
        }
    }

    #endregion

    #region Connect

    public virtual async Task<bool> GetIsConnected()
    {
        return IsConnected;
    }

    /// <summary>
    /// Only changes the options; it takes effect when StartInServerMode binds the listener.
    /// </summary>
    public virtual void SetPort(int port)
    {
        Options.ServerPort = port;
    }

    /// <summary>
    /// The endpoint set here is where ConnectAsync connects in client mode.
    /// </summary>
    public virtual void SetEndPoint(IPEndPoint endPoint)
    {
        Options.CoreEndPointTo = endPoint;
    }

    public virtual void SetEndPoint(string serverIpv4, int serverPort)
    {
        Options.CoreEndPointTo = IpManager.GetEndPoint(serverIpv4, serverPort);
    }

    public virtual void SetEndPoint(int serverPort)
    {
        // Targets the loopback address on the given port.
        Options.CoreEndPointTo = IpManager.GetEndPoint("127.0.0.1", serverPort);
    }

    #endregion

    #region Core

    #region StartInClientMode

    /// <summary>
    /// Returns once WorkingAsync has been scheduled; the connect and ping loop then runs in the
    /// background until InWork is cleared.
    /// </summary>
    public async Task StartInClientMode()
    {
        try
        {
            _ = Task.Run(WorkingAsync);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Client supervisor loop, with one round per PingDelay. A failed ping triggers a reconnect,
    /// and the loop raises connected or disconnected events only on state changes. lostConnect
    /// keeps repeated failures quiet: only the first failure after a good period is logged in
    /// detail.
    /// </summary>
    public virtual async Task WorkingAsync()
    {
        // As in server mode, sets the BusyWait spin to 50 microseconds before any traffic.
        InitialBusyWaiter(50);

        InWork = true;

        var lostConnect = false;

        //first connect
        await TryJustConnectAsync();

        while (InWork)
        {
            try
            {
                // With lostConnect set, the ping and reconnect are attempted with logging off, so
                // an outage logs its details once instead of every round.
                if (!await PingAsync(!lostConnect))
                {
                    if (!lostConnect)
                    {
                        Logger.LogWarning("Ping failed");
                        Logger.LogDebug("Connection...");
                    }

                    //Connect
                    if (!await TryConnectAsync(!lostConnect))
                    {
                        if (!lostConnect)
                        {
                            Logger.LogWarning("Connection failed");
                        }

                        // Example: a good connection drops. The ping fails and is logged, the
                        // reconnect fails and is logged, and lostConnect becomes true. Each later
                        // round retries quietly until a ping succeeds.
                        lostConnect = true;

                        Logger.LogWarning("Connection failed");

                        // Raises OnDisconnectedAsync only on the first failed round, because the
                        // method returns early once IsConnected is false.
                        await ManageDisconnectAsync();

                        await Task.Delay(Options.PingDelay);

                        continue;
                    }
                }

                if (lostConnect)
                {
                    Logger.LogTrace("Ping successfully");
                    lostConnect = false;
                }

                // Raises OnConnectedAsync only when the state changes from disconnected to
                // connected.
                await ManageConnectionAsync();

                await Task.Delay(Options.PingDelay);
            }
            catch (Exception e)
            {
                Logger.LogError("WorkingAsync error: " + e.Message + " StackTrace:" + e.StackTrace);
            }
        }
    }

    /// <summary>
    /// Edge-triggered. IsConnected is cleared before the handlers run, so a repeated call in the
    /// same outage does nothing.
    /// </summary>
    public virtual async Task ManageDisconnectAsync()
    {
        if (!IsConnected)
        {
            return;
        }

        IsConnected = false;
        if (OnDisconnectedAsync != null)
        {
            await OnDisconnectedAsync(this, new DisconnectedEventArgs());
        }
    }

    /// <summary>
    /// Edge-triggered counterpart of ManageDisconnectAsync; only the first call after a disconnect
    /// raises OnConnectedAsync.
    /// </summary>
    public virtual async Task ManageConnectionAsync()
    {
        if (IsConnected)
        {
            return;
        }

        IsConnected = true;
        if (OnConnectedAsync != null)
        {
            await OnConnectedAsync(this, new ConnectedEventArgs());
        }
    }

    /// <summary>
    /// ConnectAsync logs and swallows connect errors, so success is decided by the ping that
    /// follows, not by the connect itself.
    /// </summary>
    public async Task<bool> TryConnectAsync(bool toLog = true)
    {
        try
        {
            await Task.Run(() => ConnectAsync(toLog));
        }
        catch (Exception e)
        {
            if (toLog)
            {
                Logger.LogWarning("TryConnectAsync Fail: " + e.Message + " StackTrace:" + e.StackTrace);
            }

            return false;
        }

        return await PingAsync(toLog);
    }

    /// <summary>
    /// Used for the first connect. It returns true even when the connect failed inside
    /// ConnectAsync, because that failure is swallowed there; WorkingAsync's first ping then
    /// detects it.
    /// </summary>
    public async Task<bool> TryJustConnectAsync()
    {
        try
        {
            await Task.Run(() => ConnectAsync(true));
        }
        catch (Exception e)
        {
            Logger.LogWarning("TryJustConnectAsync Fail: " + e.Message + " StackTrace:" + e.StackTrace);
            return false;
        }

        return true;
    }

    private async Task ConnectAsync(bool toLog = true)
    {
        // Takes the receive lock so the socket is not replaced while StartReceive is partway
        // through a frame. A receive still waiting on a silently dropped link holds that lock, so
        // the old socket is closed first, which ends that receive.
        Socket?.Close();
        // A socket closed here makes a pending StartReceive read fail, which releases the lock so
        // this wait can finish.
        await _receiveLock.WaitAsync();

        try
        {
            try
            {
                Socket?.Close();
                Socket?.Dispose();
            }
            catch
            {
            }

            if (toLog)
            {
                Logger.LogDebug("Connection...");
            }

            // A new socket is created on every attempt, since a closed socket cannot be
            // reconnected.
            Socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);

            Socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
            // boost the performance for high rates of connections per second
            Socket.ReceiveBufferSize = Options.ReceiveBufferSize;
            Socket.SendBufferSize = Options.ReceiveBufferSize;

            // Connect blocks, which is why callers run ConnectAsync through Task.Run.
            Socket.Connect(Options.CoreEndPointTo);
        }
        catch (Exception e)
        {
            if (toLog)
            {
                Logger.LogWarning("ConnectAsync Fail: " + e.Message + " StackTrace:" + e.StackTrace);
            }
        }
        finally
        {
            _receiveLock.Release();
        }

        if (ReceiveTask == null)
        {
            // Only one receive loop runs at a time. StartReceive clears ReceiveTask when it exits,
            // so a later connect restarts it.
            ReceiveTask = Task.Run(StartReceive);
        }

        if (toLog)
        {
            Logger.LogTrace("Connection completed");
        }
    }

    /// <summary>
    /// Held for one whole frame read in StartReceive and around socket replacement in ConnectAsync,
    /// so a frame is never split across two sockets.
    /// </summary>
    private readonly SemaphoreSlim _receiveLock = new(1, 1);

    /// <summary>
    /// Client receive loop that outlives individual sockets. It reads the Socket property on every
    /// pass, so it picks up the socket ConnectAsync installs. While no connected socket exists it
    /// polls once per second, and it exits only when InWork is cleared.
    /// </summary>
    public async void StartReceive()
    {
        byte[] LengthRequestBuffer = new byte[2];
        while (InWork)
        {
            while (Socket != null)
            {
                if (Socket.Connected)
                {
                    try
                    {
                        // Taking the lock per frame lets ConnectAsync swap the socket between
                        // frames.
                        await _receiveLock.WaitAsync();
                        Array.Clear(LengthRequestBuffer);
                        // A zero-byte read, such as from a closed peer, reads no body; the lock is
                        // released and the loop tries again.
                        if (await Socket.ReceiveAsync(LengthRequestBuffer, SocketFlags.None) > 0)
                        {
                            var requestSize = BitConverter.ToUInt16(LengthRequestBuffer, 0);
                            byte[] requestBytes = new byte[requestSize];
                            // Reads exactly the length given by the prefix, however many segments
                            // it arrives in; a short stream throws and is handled below.
                            await new NetworkStream(Socket, false).ReadExactlyAsync(requestBytes);

                            _ = Task.Run(async () => await ProcessingRequest(requestBytes, Socket));
                        }

                        _receiveLock.Release();

                        // Spins for the configured interval between frames.
                        BusyWait();
                    }
                    catch (Exception e)
                    {
                        // The lock is released on the failure path too, so ConnectAsync is not
                        // blocked by a failed read. The one-second pause keeps a broken socket
                        // from spinning the loop.
                        _receiveLock.Release();
                        Logger.LogWarning("StartReceive failed: " + e.Message + " StackTrace:" + e.StackTrace);
                        await Task.Delay(1000);
                    }
                }
                else
                {
                    // A disconnected socket leaves the inner loop; the outer loop waits a second
                    // and checks again.
                    break;
                }
            }

            await Task.Delay(1000);
        }

        // Clearing this lets the next ConnectAsync start a new loop.
        ReceiveTask = null;
    }

    /// <summary>
    /// Sends a ping on the current client socket and waits up to three seconds. Success needs a
    /// response without an exception and with an empty ErrorString; only then is LastPingTime
    /// updated. The result fields are cleared on both paths.
    /// </summary>
    public async Task<bool> PingAsync(bool toLog = true)
    {
        try
        {
            pingRequestData = new PingRequest();

            pingWebResponse = await SendRequestAsyncControl(
                BinaryConverter.Serialize(pingRequestData),
                (ushort)RequestMarkEnum.PingRequest,
                TimeSpan.FromSeconds(3),
                toLog);

            if (pingWebResponse.Exception != null)
            {
                throw pingWebResponse.Exception;
            }

            // A non-empty ErrorString from the peer is turned into a local exception with a
            // prefix, so it takes the same failure path as a transport error.
            pingResponse = BinaryConverter.Deserialize<PingResponse>(pingWebResponse.Data);
            //Verify errors

            if (!string.IsNullOrWhiteSpace(pingResponse.ErrorString))
            {
                throw new Exception("|OS|" + pingResponse.ErrorString);
            }

            LastPingTime = DateTime.Now;
            pingRequestData = null;
            pingWebResponse = null;
            pingResponse = null;

            return true;
        }
        catch (Exception e)
        {
            if (toLog)
            {
                Logger.LogWarning("Ping failed: " + e.Message + " StackTrace:" + e.StackTrace);
            }

            pingRequestData = null;
            pingWebResponse = null;
            pingResponse = null;

            return false;
        }
    }

    /// <summary>
    /// Same as the overload above but pings a given socket, such as one client connection on the
    /// server side.
    /// </summary>
    public async Task<bool> PingAsync(Socket socket, bool toLog = true)
    {
        try
        {
            pingRequestData = new PingRequest();

            pingWebResponse = await SendRequestAsyncControl(socket,
                BinaryConverter.Serialize(pingRequestData),
                (ushort)RequestMarkEnum.PingRequest,
                TimeSpan.FromSeconds(3), toLog);

            if (pingWebResponse.Exception != null)
            {
                throw pingWebResponse.Exception;
            }

            pingResponse = BinaryConverter.Deserialize<PingResponse>(pingWebResponse.Data);
            //Verify errors

            if (!string.IsNullOrWhiteSpace(pingResponse.ErrorString))
            {
                throw new Exception("|OS|" + pingResponse.ErrorString);
            }

            LastPingTime = DateTime.Now;
            pingRequestData = null;
            pingWebResponse = null;
            pingResponse = null;

            return true;
        }
        catch (Exception e)
        {
            if (toLog)
            {
                Logger.LogWarning("Ping failed: " + e.Message + " StackTrace:" + e.StackTrace);
            }

            pingRequestData = null;
            pingWebResponse = null;
            pingResponse = null;
            return false;
        }
    }

    /// <summary>
    /// Measures one round trip in milliseconds, from just before the send to just after the answer.
    /// The peer echoes the payload through ManageSpeedTestRequest, and a mismatch counts as a
    /// failure.
    /// </summary>
    public async Task<Result<double>> SpeedTestAsync()
    {
        try
        {
            speedTestRequestData = new SpeedTestRequest();

            DateTime Start = DateTime.Now;

            // Waits at most five seconds; a timeout returns a failed response, which is rethrown
            // below.
            speedTestWebResponse = await SendRequestAsyncControl(
                BinaryConverter.Serialize(speedTestRequestData),
                (ushort)RequestMarkEnum.SpeedTestRequest,
                TimeSpan.FromSeconds(5), true);

            DateTime End = DateTime.Now;

            if (speedTestWebResponse.Exception != null)
            {
                throw speedTestWebResponse.Exception;
            }

            speedTestResponse = BinaryConverter.Deserialize<SpeedTestResponse>(speedTestWebResponse.Data);

            if (!string.IsNullOrWhiteSpace(speedTestResponse.ErrorString))
            {
                throw new Exception("|OS|" + speedTestResponse.ErrorString);
            }

            // Compares the echoed bytes element by element against what was sent.
            if (!speedTestRequestData.data.SequenceEqual(speedTestResponse.data))
            {
                throw new Exception("data corruption");
            }

            Logger.LogDebug("SpeedTest done");

            speedTestRequestData = null;
            speedTestWebResponse = null;
            speedTestResponse = null;

            // Example: with Start and End 42 ms apart, the result is Ok(42.0). The time includes
            // serialization, the send lock and both BusyWait spins, as well as the network.
            return Result.Ok<double>((End - Start).TotalMilliseconds);
        }
        catch (Exception e)
        {
            Logger.LogWarning("SpeedTest failed: " + e.Message + " StackTrace:" + e.StackTrace);

            speedTestRequestData = null;
            speedTestWebResponse = null;
            speedTestResponse = null;

            return Result.Fail<double>(e);
        }
    }

    // SpeedTest variables
    private PingRequest pingRequestData;
    /// <summary>
    /// These fields hold the request and answer of the ping or speed test in progress. Being
    /// instance fields, they are shared between concurrent calls of the same kind.
    /// </summary>
    private WebResponse pingWebResponse;
    private PingResponse pingResponse;
    private SpeedTestRequest speedTestRequestData;
    private WebResponse speedTestWebResponse;
    private SpeedTestResponse speedTestResponse;

    /// <summary>
    /// Serializes whole frames. SendPacket holds it across both the prefix send and the body send,
    /// so two senders never interleave their bytes. InitialBusyWaiter also takes it while changing
    /// desiredTicks.
    /// </summary>
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    /// <summary>
    /// Read by BusyWait and set by InitialBusyWaiter; while it is zero, BusyWait returns at once.
    /// </summary>
    private long desiredTicks; // skipping time and lower to tweak CPU usage

    /// <summary>
    /// Converts microseconds into Stopwatch ticks for BusyWait. It is async void, so callers do not
    /// wait for it; until the lock is obtained, the previous value stays in use.
    /// </summary>
    public async void InitialBusyWaiter(int microseconds)
    {
        // synchronization management between send/receive threads
        await _sendLock.WaitAsync();

        // Example: with a 10 MHz Stopwatch this is 10 ticks per microsecond, so 50 microseconds
        // become 500 ticks.
        double ticksPerMicros = Stopwatch.Frequency / 1_000_000.0;
        
        desiredTicks = (long)(microseconds * ticksPerMicros);

        _sendLock.Release();
    }

    /// <summary>
    /// Spins the CPU until desiredTicks have passed, measured with Stopwatch timestamps; it does
    /// not yield the thread.
    /// </summary>
    public void BusyWait()
    {
        var startTimestamp = Stopwatch.GetTimestamp();
        long elapsed;
        do
        {
            elapsed = Stopwatch.GetTimestamp();
        } while (elapsed - startTimestamp < desiredTicks);
    }

    /// <summary>
    /// Overloads with a TimeSpan make a single attempt that waits up to that long. Overloads
    /// without a socket use the current Socket, and byte-array overloads wrap the data in a request
    /// with a new id.
    /// </summary>
    public async Task<WebResponse> SendRequestAsyncControl(WebRequest request, TimeSpan timeSpan, bool toLog = true) =>
        await SendRequestInternalAsync(Socket, request, timeSpan, toLog);
    public async Task<WebResponse> SendRequestAsyncControl(Socket socket, WebRequest request, TimeSpan timeSpan, bool toLog = true) =>
        await SendRequestInternalAsync(socket, request, timeSpan, toLog);
    public async Task<WebResponse> SendRequestAsyncControl(byte[] requestData, ushort requestType, TimeSpan timeSpan, bool toLog = true) =>
        await SendRequestAsyncControl(Socket, requestData, requestType, timeSpan, toLog);

    public async Task<WebResponse> SendRequestAsyncControl(Socket socket, byte[] requestData, ushort requestType, TimeSpan timeSpan, bool toLog = true)
    {
        var request = GenerateRequest(requestData, requestType);
        return await SendRequestInternalAsync(socket, request, timeSpan, toLog);
    }
    
    /// <summary>
    /// Overloads with a count retry up to Count times, each attempt waiting up to the given
    /// TimeSpan, and throw the last exception if every attempt fails.
    /// </summary>
    public async Task<WebResponse> SendRequestAsyncControl(WebRequest request, int Count, TimeSpan timeSpan) =>
        await SendRequestAsyncTryAsync(Socket, request, Count, true, timeSpan);
    public async Task<WebResponse> SendRequestAsyncControl(Socket socket, WebRequest request, int Count, TimeSpan timeSpan) =>
        await SendRequestAsyncTryAsync(socket,request, Count, true, timeSpan);
    public async Task<WebResponse> SendRequestAsyncControl(byte[] requestData, ushort requestType, int Count, TimeSpan timeSpan) =>
        await SendRequestAsyncControl(Socket, requestData, requestType, Count, timeSpan);

    public async Task<WebResponse> SendRequestAsyncControl(Socket socket, byte[] requestData, ushort requestType, int Count, TimeSpan timeSpan)
    {
        var request = GenerateRequest(requestData, requestType);
        return await SendRequestAsyncTryAsync(socket, request, Count, true, timeSpan);
    }
    
    /// <summary>
    /// Same retrying as above, but each attempt waits for Options.StandartReceiveTimeout.
    /// </summary>
    public async Task<WebResponse> SendRequestAsyncControl(WebRequest request, int Count) =>
        await SendRequestAsyncTryAsync(Socket, request, Count, false);
    public async Task<WebResponse> SendRequestAsyncControl(Socket socket, WebRequest request, int Count) =>
        await SendRequestAsyncTryAsync(socket, request, Count, false);
    public async Task<WebResponse> SendRequestAsyncControl(byte[] requestData, ushort requestType, int Count) =>
        await SendRequestAsyncControl(Socket, requestData, requestType, Count);

    public async Task<WebResponse> SendRequestAsyncControl(Socket socket, byte[] requestData, ushort requestType, int Count)
    {
        var request = GenerateRequest(requestData, requestType);
        return await SendRequestAsyncTryAsync(socket, request, Count, false);
    }

    /// <summary>
    /// Retries the same request, so every attempt uses the same RequestId. An answer arriving late
    /// from an earlier attempt therefore completes the later attempt's wait. A Count of 0 or less
    /// makes no attempt and returns an empty response with no data.
    /// </summary>
    private async Task<WebResponse> SendRequestAsyncTryAsync(Socket socket, WebRequest request, int Count, bool TimeOut, TimeSpan timeSpan = default)
    {
        var response = new WebResponse();
        var webRequestType = request.Type;
        // Example with Count 3: attempt 1 times out and logs a warning, attempt 2 returns data and
        // the loop breaks. If attempt 3 had also failed with an exception, that exception would be
        // thrown.
        for (var i = 1; i <= Count; i++)
        {
            if (TimeOut)
            {
                response = await SendRequestInternalAsync(socket, request, timeSpan);
            }
            else
            {
                response = await SendRequestInternalAsync(socket, request);
            }

            // The exception is thrown only after the last attempt; earlier failures are logged and
            // retried.
            if (response.Exception != null)
            {
                Logger.LogWarning("Fail send " + webRequestType.ToString() + " TryCount: " + i.ToString() + " ex: " + response.Exception?.ToString());
                if (i == Count)
                {
                    Logger.LogError("Fail send " + webRequestType.ToString() + " : " + response.Exception?.ToString());
                    throw response.Exception;
                }
            }

            // A response with no exception but null data also counts as a failure; on the last
            // attempt it gets an exception and is returned rather than thrown.
            if (response.Data == null)
            {
                Logger.LogWarning("Send " + webRequestType.ToString() + " WTF?! response data == null. TryCount: " + i.ToString());
                if (i == Count)
                {
                    Logger.LogError("Send " + webRequestType.ToString() +
                                    " WTF?! response data == null, fuck this shit");
                    response.Exception = new Exception("error occurred onno derrucco rorre");
                }
            }

            if (response.Exception == null && response.Data != null)
            {
                break;
            }
        }

        request = null;

        return response;
    }

    /// <summary>
    /// Each call gets a new Guid, so every outgoing request has its own slot in
    /// DictionaryResponseTask.
    /// </summary>
    private protected WebRequest GenerateRequest(byte[] requestData, ushort requestType)
    {
        var request = new WebRequest
        {
            Data = requestData,
            Type = requestType,
            RequestId = Guid.NewGuid()
        };
        return request;
    }

    /// <summary>
    /// Used for answers, which must carry the caller's request id so the caller's pending wait is
    /// found.
    /// </summary>
    private protected WebRequest GenerateRequest(byte[] requestData, ushort requestType, Guid requestId)
    {
        var request = new WebRequest
        {
            Data = requestData,
            Type = requestType,
            RequestId = requestId
        };
        return request;
    }

    /// <summary>
    /// These overloads wait up to Options.StandartReceiveTimeout for an answer.
    /// </summary>
    public async Task<WebResponse> SendRequestAsync(WebRequest request) => await SendRequestInternalAsync(Socket, request);
    public async Task<WebResponse> SendRequestAsync(Socket socket, WebRequest request) => await SendRequestInternalAsync(socket, request);
    public async Task<WebResponse> SendRequestAsync(byte[] requestData, ushort requestType) => await SendRequestAsync(Socket, requestData, requestType);

    public async Task<WebResponse> SendRequestAsync(Socket socket, byte[] requestData, ushort requestType)
    {
        var request = GenerateRequest(requestData, requestType);
        return await SendRequestInternalAsync(socket, request);
    }

    /// <summary>
    /// Sends a request and waits for the matching ResponseRequest, or fails after
    /// Options.StandartReceiveTimeout. Every outcome is returned as a WebResponse and nothing is
    /// thrown. A failure carries the request id, and an empty answer counts as a failure.
    /// </summary>
    private async Task<WebResponse> SendRequestInternalAsync(Socket socket, WebRequest request, bool toLog = true)
    {
        if (socket == null || !socket.Connected)
        {
            var ex = new Exception("Socket not available");
            if (toLog)
            {
                Logger.LogWarning(ex, "SendRequestInternalAsync Fail: " + ex.Message + " StackTrace:" + ex.StackTrace);
            }
            return WebResponse.GetFailed(ex, request.RequestId);
        }

        var webRequestBytes = BinaryConverter.Serialize(request);

        var tcs = new TaskCompletionSource<byte[]>();
        var responseTask = tcs.Task;

        // Registered before sending so that an answer arriving right after the send still finds
        // its entry.
        DictionaryResponseTask.TryAdd(request.RequestId, tcs);

        //Send to server
        var sendPacketResult = await SendPacket(webRequestBytes, socket, (RequestMarkEnum)request.Type);
        
        // A failed send removes the entry at once, since no answer can come for it.
        if (!sendPacketResult.IsSuccess)
        {
            // if response isn't completed remove dictionary data
            DictionaryResponseTask.RemoveIfContained(request.RequestId);

            return WebResponse.GetFailed(sendPacketResult.Exception, request.RequestId);
        }

        // Whichever finishes first decides: the answer or the delay. The entry is removed in both
        // cases, so timed-out requests do not accumulate.
        var isTimeout = await Task.WhenAny(responseTask, Task.Delay(Options.StandartReceiveTimeout)) != responseTask;

        WebResponse webResponse = null;
        // Result is read only when the answer task won the race, so this never blocks.
        if (!isTimeout)
            webResponse = new WebResponse(responseTask.Result);

        DictionaryResponseTask.RemoveIfContained(request.RequestId);

        if (isTimeout)
        {
            return WebResponse.GetFailed(new Exception($"Timeout: {Options.StandartReceiveTimeout.TotalMilliseconds} ms."), request.RequestId);
        }

        if (webResponse == null)
        {
            var ex = new Exception("WebResponse is null");
            Logger.LogError(ex, "SendRequestInternalAsync Fail: " + ex.Message);
            return WebResponse.GetFailed(ex, request.RequestId);
        }

        if (webResponse.Data == null)
        {
            var ex = new Exception("WebResponse has no data");
            Logger.LogError(ex, "SendRequestInternalAsync Fail: " + ex.Message);
            return WebResponse.GetFailed(ex, request.RequestId);
        }

        // Zero-length answers are rejected the same way as missing ones.
        if (webResponse.Data.Length == 0)
        {
            var ex = new Exception("WebResponse has no data");
            Logger.LogError(ex, "SendRequestInternalAsync Fail: " + ex.Message);
            return WebResponse.GetFailed(ex, request.RequestId);
        }

        return webResponse;
    }

    /// <summary>
    /// Same as the overload above but with a caller-chosen wait. A TimeSpan of zero makes the delay
    /// finish at once, so the call normally times out unless the answer has already arrived.
    /// </summary>
    private async Task<WebResponse> SendRequestInternalAsync(Socket socket, WebRequest request, TimeSpan timeSpan, bool toLog = true)
    {
        if (socket == null || !socket.Connected)
        {
            var ex = new Exception("Socket not available");
            if (toLog)
            {
                Logger.LogWarning(ex, "SendRequestInternalAsync Fail: " + ex.Message + " StackTrace:" + ex.StackTrace);
            }
            return WebResponse.GetFailed(ex, request.RequestId);
        }

        var webRequestBytes = BinaryConverter.Serialize(request);

        var tcs = new TaskCompletionSource<byte[]>();
        var responseTask = tcs.Task;

        DictionaryResponseTask.TryAdd(request.RequestId, tcs);

        //Send to server
        var sendPacketResult = await SendPacket(webRequestBytes, socket, (RequestMarkEnum)request.Type);

        if (!sendPacketResult.IsSuccess)
        {
            // if response isn't completed remove dictionary data
            DictionaryResponseTask.RemoveIfContained(request.RequestId);

            return WebResponse.GetFailed(sendPacketResult.Exception, request.RequestId);
        }

        var isTimeout = await Task.WhenAny(responseTask, Task.Delay(timeSpan)) != responseTask;

        WebResponse webResponse = null;
        if (!isTimeout)
            webResponse = new WebResponse(responseTask.Result);

        DictionaryResponseTask.RemoveIfContained(request.RequestId);

        if (isTimeout)
        {
            return WebResponse.GetFailed(new Exception($"Timeout: {timeSpan.TotalMilliseconds} ms."), request.RequestId);
        }

        if (webResponse == null)
        {
            var ex = new Exception("WebResponse is null");
            Logger.LogError(ex, ex.Message);
            return WebResponse.GetFailed(ex, request.RequestId);
        }

        if (webResponse.Data == null)
        {
            var ex = new Exception("WebResponse has no data");
            Logger.LogError(ex, "SendRequestInternalAsync Fail: " + ex.Message);
            return WebResponse.GetFailed(ex, request.RequestId);
        }

        if (webResponse.Data.Length == 0)
        {
            var ex = new Exception("WebResponse has no data");
            Logger.LogError(ex, ex.Message);
            return WebResponse.GetFailed(ex, request.RequestId);
        }

        return webResponse;
    }

    /// <summary>
    /// Fire-and-forget sends: no DictionaryResponseTask entry is made, and the result reports only
    /// whether the frame went out.
    /// </summary>
    public async Task<Result> SendRequestAsyncNoResponse(Socket socket, WebRequest request) => await SendRequestInternalAsyncNoResponse(socket, request);
    public async Task<Result> SendRequestAsyncNoResponse(WebRequest request) => await SendRequestInternalAsyncNoResponse(Socket, request);
    public async Task<Result> SendRequestAsyncNoResponse(byte[] requestData, ushort requestType) => await SendRequestAsyncNoResponse(Socket, requestData, requestType);

    public async Task<Result> SendRequestAsyncNoResponse(Socket socket, byte[] requestData, ushort requestType)
    {
        var request = GenerateRequest(requestData, requestType);
        return await SendRequestInternalAsyncNoResponse(socket, request);
    }
    /// <summary>
    /// Sends under a given id, which is how answers reach the waiting caller on the other side.
    /// </summary>
    public async Task<Result> SendRequestAsyncNoResponse(Socket socket, byte[] requestData, ushort requestType, Guid RequestId)
    {
        var request = GenerateRequest(requestData, requestType, RequestId);
        return await SendRequestInternalAsyncNoResponse(socket, request);
    }
    
    /// <summary>
    /// Unlike the waiting variants, an unavailable socket is always logged here, because this path
    /// has no toLog flag.
    /// </summary>
    private async Task<Result> SendRequestInternalAsyncNoResponse(Socket socket, WebRequest request)
    {
        if (socket == null || !socket.Connected)
        {
            Exception ex = new("Socket not available");
            Logger.LogWarning(ex, "SendRequestInternalAsyncNoResponse Fail: " + ex.Message + " StackTrace:" + ex.StackTrace);
            return Result.Fail(ex);
        }

        var webRequestBytes = BinaryConverter.Serialize(request);

        //Send to server
        return await SendPacket(webRequestBytes, socket, (RequestMarkEnum)request.Type);
    }

    /// <summary>
    /// Writes one frame: a two-byte length and then the serialized bytes, both under _sendLock. The
    /// caller's array is zeroed in the finally block even on success, so callers must not use the
    /// array after passing it here.
    /// </summary>
    public async Task<Result> SendPacket(byte[] webRequestBytes, Socket socket,
        RequestMarkEnum mark = RequestMarkEnum.MultiPacket)
    {
        await _sendLock.WaitAsync();
        
        try
        {
            // BusyWait runs before each of the two sends while the lock is held, which also paces
            // any other sender waiting on _sendLock.
            BusyWait();
            // Each frame is a two-byte length from BitConverter (host byte order), then the
            // serialized bytes. Receivers read the same two bytes as a ushort, so a larger body
            // fails here instead of going out with a wrong length.
            if (webRequestBytes.Length > ushort.MaxValue)
            {
                throw new Exception("Request of " + webRequestBytes.Length + " bytes is larger than a frame holds");
            }
            // The cast to short keeps the same two bytes as the unsigned length. For example,
            // 40000 becomes -25536, whose bytes the receiver's ToUInt16 reads back as 40000.
            await socket.SendAsync(BitConverter.GetBytes((short)webRequestBytes.Length), SocketFlags.None);
            BusyWait();
            await socket.SendAsync(webRequestBytes, SocketFlags.None);

            return Result.Ok();
        }
        catch (Exception ex)
        {
            Logger.LogError("SendPacket Fail: " + ex.Message + " StackTrace:" + ex.StackTrace);
            return Result.Fail(ex);
        }
        finally
        {
            _sendLock.Release();
            // Zeroing happens after the lock is released, while the caller's array is still
            // referenced.
            Array.Clear(webRequestBytes, 0, webRequestBytes.Length);
            webRequestBytes = null;
        }
    }
    
    /// <summary>
    /// Same framing as SendPacket, but the caller's array is zeroed only when the send fails; after
    /// a successful send it is left intact.
    /// </summary>
    public async Task<Result> SendPacketF(byte[] webRequestBytes, Socket socket,
        RequestMarkEnum mark = RequestMarkEnum.MultiPacket)
    {
        await _sendLock.WaitAsync();
        
        try
        {
            BusyWait();
            if (webRequestBytes.Length > ushort.MaxValue)
            {
                throw new Exception("Request of " + webRequestBytes.Length + " bytes is larger than a frame holds");
            }
            await socket.SendAsync(BitConverter.GetBytes((short)webRequestBytes.Length), SocketFlags.None);
            BusyWait();
            await socket.SendAsync(webRequestBytes, SocketFlags.None);

            return Result.Ok();
        }
        catch (Exception ex)
        {
            Logger.LogError("SendPacket Fail: " + ex.Message + " StackTrace:" + ex.StackTrace);
            
            // Only this failure path clears the array.
            Array.Clear(webRequestBytes, 0, webRequestBytes.Length);
            webRequestBytes = null;
            
            return Result.Fail(ex);
        }
        finally
        {
            _sendLock.Release();
        }
    }

    /// <summary>
    /// Turns a response into either an OkResponse or an exception: a transport failure is rethrown
    /// as is, and a remote ErrorString is rethrown with the same prefix PingAsync uses.
    /// </summary>
    public OkResponse CheckOkResponse(WebResponse WebResponse)
    {
        if (WebResponse.Exception != null)
        {
            throw WebResponse.Exception;
        }

        var okResponse = BinaryConverter.Deserialize<OkResponse>(WebResponse.Data);

        if (!string.IsNullOrWhiteSpace(okResponse.ErrorString))
        {
            throw new Exception("|OS|" + okResponse.ErrorString);
        }

        return okResponse;
    }

    /// <summary>
    /// Clearing InWork ends WorkingAsync and StartReceive after their current pass. A null Socket
    /// also makes StartAccept return on its next pass.
    /// </summary>
    public virtual void Disconnect()
    {
        InWork = false;

        Socket?.Close();
        Socket?.Dispose();

        Socket = null;
    }

    /// <summary>
    /// Does what Disconnect does and also drops all pending waits. With the map set to null, later
    /// sends that expect an answer cannot register, so the instance must not be used for sending
    /// afterwards.
    /// </summary>
    public virtual void Dispose()
    {
        InWork = false;

        Socket?.Close();
        Socket?.Dispose();

        Socket = null;
        
        // Clearing removes the entries without completing them, so a caller still waiting only
        // finishes when its own timeout fires.
        DictionaryResponseTask.Clear();
        DictionaryResponseTask = null;
    }
    
    #endregion General
    #endregion
}
