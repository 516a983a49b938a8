/*
 * Runs a UDP request/response endpoint on one dual-stack socket. A receive loop copies each
 * datagram into a pooled buffer and hands it to a task that deserializes a WebPacket, dispatches
 * each WebRequest through ManageRequest and, when the response asks for it, sends back a
 * ResponseRequest carrying the caller's RequestId. Outgoing calls register a TaskCompletionSource
 * in DictionaryResponseTask under their RequestId, send the packet and wait with a timeout until
 * an incoming ResponseRequest with that id completes the source. Most single-packet sends go
 * through PrepareSend, which writes the datagram at once or, with traffic control on and the
 * request marked for it, queues it by sequence number for a pacing loop that spins between
 * packets. Ping, speed and MTU probes, a per-second statistics timer and busy-wait helpers are
 * built on these paths. Send paths fail while the socket created in Start is absent, and Dispose
 * clears the loop flags and releases the socket and queues.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using BinaryPack;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.ObjectPool;
using Snitch.Client.Events.Args;
using Snitch.Client.Events.Handlers;
using Snitch.Core;
using Snitch.Core.Abstractions.Server;
using Snitch.Core.Utilities;
using Snitch.Core.Utilities.Statistic;
using Snitch.Core.Web;
using Snitch.Core.Web.Request;
using Snitch.Core.Web.Response;
using Snitch.Server.Events.Handlers;
using Wizard.Win32;
using WebRequest = Snitch.Core.Web.WebRequest;
using WebResponse = Snitch.Core.Web.WebResponse;

namespace Snitch.Server
{
    public abstract class CoreObtadexUdpServer : IPacketSender
    {
        #region Params

        /// <summary>
        /// Guards _CurrentMTU. The CurrentMTU property takes it for each read and write when FixMTU
        /// is false, and skips it entirely in fixed mode.
        /// </summary>
        protected object CurrentMTULock = new object();
        /// <summary>
        /// Working MTU in bytes. LogisticRequest compares each request against it to choose between
        /// a lone datagram and batching, and a new PacketLogister is built with the value current
        /// at that moment. Starts at MinMTU, 576.
        /// </summary>
        private ushort _CurrentMTU = MinMTU;
        /// <summary>
        /// Value reported by CurrentMTU and returned by MtuTestAsync without probing while FixMTU
        /// is true; in that mode writes to CurrentMTU are dropped.
        /// </summary>
        public  ushort FixMTUValue { get; protected set; } = MinMTU;

        protected object CurrentDelayLock = new object();
        private double _CurrentDelay = DefaultDelay;
        /// <summary>
        /// When true, GetResponseAndSend logs the type and sender of each incoming request at
        /// information level and skips the QuantumLogger marker.
        /// </summary>
        protected bool DetailedLogs;

        #endregion

        #region Const

        protected const ushort MaxMTU = 1472;
        /// <summary>
        /// Starting value of both _CurrentMTU and FixMTUValue and the default Mtu of
        /// SpeedTestAsync, where it yields a test payload of 576 - 23 - 5 = 548 bytes.
        /// </summary>
        protected const ushort MinMTU = 576;
        protected const double DefaultDelay = 300;
        // byte + uint
        protected const ushort MinPacketSize = 5;
        //5 + 18
        protected const ushort MinRequestSize = 23;
        protected const ushort MinReSendRequestSize = 18;
        #endregion

        #region Tasks

        /// <summary>
        /// The one dual-stack UDP socket for all traffic: created and bound in Start, closed and
        /// set to null in Dispose. Each send entry point checks it for null and returns a failure
        /// instead of throwing.
        /// </summary>
        protected System.Net.Sockets.Socket Socket;
        /// <summary>
        /// Fires TimeToStatistic once per second while running; created by InitialStatistician and
        /// released by StopStatistician.
        /// </summary>
        private System.Timers.Timer StatisticTimer;

        /// <summary>
        /// Staging buffers for ReceiveAsync. Each rent is returned either right after a synchronous
        /// completion or by HandleIOCompleted.
        /// </summary>
        private ArrayPool<byte> receiveBufferPool;
        /// <summary>
        /// Holds the per-datagram copies that RefrainReceive hands to ProcessingRequest, which
        /// returns each one, cleared, in its finally block. Created in Start.
        /// </summary>
        private ArrayPool<byte> processingBufferPool;
        /// <summary>
        /// Staging buffers for SendAsync, returned after a synchronous completion or by
        /// HandleIOCompleted. Created in Start.
        /// </summary>
        private ArrayPool<byte> sendBufferPool;
        private ObjectPool<SocketAsyncEventArgs> socketAsyncEventArgsPool;

        #endregion

        #region InternalTasks

        /// <summary>
        /// Pending replies by RequestId. A sender adds its completion source before sending,
        /// ManageResponseRequest completes it when a ResponseRequest with that id arrives, and the
        /// sender removes the entry after success, failure or timeout. A reply whose id is no
        /// longer present is dropped.
        /// </summary>
        protected ConcurrentDictionary<Guid, TaskCompletionSource<byte[]>> DictionaryResponseTask = new ConcurrentDictionary<Guid, TaskCompletionSource<byte[]>>();
        #endregion

        #region Events

        public event ClientConnectedEventHandler? ClientConnected;
        public event ClientDisconnectedEventHandler? ClientDisconnected;

        public event PingedEventHandler? Pinged;

        /// <summary>
        /// Used unconditionally, starting with the trace line in Start, so it has to be assigned
        /// before Start or any send is called.
        /// </summary>
        protected ILogger Logger { get; set; }
        /// <summary>
        /// Only written to when Options.QuantumLogs is on and DetailedLogs is off, so it must be
        /// assigned in that configuration.
        /// </summary>
        protected ILogger? QuantumLogger { get; set; }

        #endregion

        #region Events

        #region Stat
        /// <summary>
        /// Guards SendedRequestDic and ReadedRequestDic, which TimeToStatistic rebuilds every tick;
        /// anything reading those maps needs the same lock to see one whole second at once.
        /// </summary>
        public object StatLock { get; set; } = new object();

        /// <summary>
        /// Raw send records for the current second, appended by StatSendedRequest and swapped out
        /// by TimeToStatistic under the lock above.
        /// </summary>
        private object SendedRequestStatLock = new object();
        private List<ProcessedRequest> SendedRequests = new List<ProcessedRequest>();

        /// <summary>
        /// Same scheme for received records, filled by StatReadedRequest.
        /// </summary>
        private object ReadedRequestStatLock = new object();
        private List<ProcessedRequest> ReadedRequests = new List<ProcessedRequest>();


        /// <summary>
        /// Taken by StatSendedRequest around each increment of SendByteRateCounter. A ulong add is
        /// not atomic on every platform, so readers of the counter need this lock too.
        /// </summary>
        public object SendByteRateLock { get; set; } = new object();
        public object ReadByteRateLock { get; set; } = new object();




        /// <summary>
        /// Sizes of the requests sent in the last completed one-second tick, grouped by request
        /// mark. The map is replaced wholesale each tick, so a mark with no traffic in that second
        /// has no entry.
        /// </summary>
        private Dictionary<RequestMarkEnum, List<uint>> SendedRequestDic = new Dictionary<RequestMarkEnum, List<uint>>();
        private Dictionary<RequestMarkEnum, List<uint>> ReadedRequestDic = new Dictionary<RequestMarkEnum, List<uint>>();
        #endregion

        #endregion

        #region SocketReceiveEntites

        /// <summary>
        /// Caches one IPEndPoint per sender address so the receive loop does not build a new
        /// endpoint for every datagram; SocketAddress compares by content, so repeats hit the
        /// cache. Only the single receive loop touches this plain Dictionary. The cached object is
        /// the one ProcessingRequest rewrites from IPv4-mapped to IPv4, so later datagrams from
        /// that sender get the already converted endpoint.
        /// </summary>
        private Dictionary<SocketAddress, EndPoint> _endpointLookup = new();
        
        /// <summary>
        /// Serves only as the factory whose Create turns a received SocketAddress into an
        /// IPEndPoint; its own address and port play no part.
        /// </summary>
        private IPEndPoint _endpointFactory = new IPEndPoint(IPAddress.Any, 0);

        #endregion

        #region ReceiveSpeed
        List<double> list = new();
        object Lock = new();

        #endregion

        #region Trafic

        /// <summary>
        /// One-slot gate that the SocketAsyncEventArgs overload of
        /// SendRequestInternalAsyncNoResponse holds around its spin wait and send, so those sends
        /// go out one at a time.
        /// </summary>
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// One PacketLogister per destination, created on first use by LogisticRequest for requests
        /// small enough to batch. Dispose disposes every logister in it.
        /// </summary>
        private ConcurrentDictionary<IPEndPoint, PacketLogister> LogisterDictionary = new ConcurrentDictionary<IPEndPoint, PacketLogister>();
        /// <summary>
        /// Sequence-numbered trucks drained in order by RefrainSend. The numbered SendPacket and
        /// SendPacketF overloads remove each entry once handled, and Dispose disposes what is left.
        /// </summary>
        private ConcurrentDictionary<ulong, WebTruck> SendDictionary = new ConcurrentDictionary<ulong, WebTruck>();



        /// <summary>
        /// Index into TraficLimitVariants that chooses the pacing rate of RefrainTraficSend; Start
        /// overwrites it from Options when traffic control is on. A value of 0 also makes that loop
        /// sleep 1 ms when idle instead of spinning. An index past the end throws only after the
        /// taken truck has been sent, so that packet goes out unpaced and the error is logged.
        /// </summary>
        public byte Shakal { get; set; } = 1;
        /// <summary>
        /// Pacing limits in bytes per second, because TraficBusyWait divides the packet length by
        /// them. For example, a 1250-byte packet at 1250000 waits 1250 * 1000000 / 1250000 - 200 =
        /// 800 microseconds after sending. Replaced from Options in Start when traffic control is
        /// on.
        /// </summary>
        public List<int> TraficLimitVariants = new List<int>() {  86250, 117500, 365000, 625000, 1250000 };
        /// <summary>
        /// Paced outgoing queue. PrepareSend adds trucks under consecutive TraficSendCounter
        /// values, and RefrainTraficSend removes them strictly in key order starting at 0.
        /// </summary>
        private ConcurrentDictionary<ulong, WebTruck> TraficDictionary = new ConcurrentDictionary<ulong, WebTruck>();

        private object LogisterLock = new object();
        private object SendCounterLock = new object();
        /// <summary>
        /// Makes reading and incrementing TraficSendCounter one step, so two concurrent senders
        /// never get the same key; a shared key would make TryAdd drop the second truck.
        /// </summary>
        private object TraficSendCounterLock = new object();

        /// <summary>
        /// Performance-counter ticks per second from QueryPerformanceFrequency, filled in Start
        /// before the pacing loop begins. TraficBusyWait converts microseconds to counter ticks
        /// with it. Stays 0 when traffic control is off.
        /// </summary>
        private long frequency;

        #endregion

        #region Server

        public bool FixMTU { get; protected set; }
        /// <summary>
        /// Reads FixMTU without a lock. In fixed mode the getter returns FixMTUValue and the setter
        /// ignores the value; otherwise both go through CurrentMTULock.
        /// </summary>
        public ushort CurrentMTU
        {
            get
            {
                if(FixMTU)
                    return FixMTUValue;
                
                lock (CurrentMTULock)
                {
                    return _CurrentMTU;
                }
            }
            protected set
            {
                if (!FixMTU)
                {
                    lock (CurrentMTULock)
                    {
                        _CurrentMTU = value;
                    }
                }
            }
        }
        /// <summary>
        /// Lock-guarded value starting at DefaultDelay; both accessors take CurrentDelayLock.
        /// </summary>
        public double CurrentDelay
        {
            get
            {
                lock (CurrentDelayLock)
                {
                    return _CurrentDelay;
                }
            }
            protected set
            {
                lock (CurrentDelayLock)
                {
                    _CurrentDelay = value;
                }
            }
        }
        public Guid SessionId { get; protected set; }
        /// <summary>
        /// Must be assigned before Start. It supplies the port, buffer sizes and pool limits, the
        /// default destination CoreEndPointTo, timeouts, the ping interval and traffic-control
        /// settings, and most send overloads read it on every call.
        /// </summary>
        public IWebObtadexServerOptions Options { get; set; }
        /// <summary>
        /// Loop flag of WorkingAsync, set when that loop begins and cleared by Dispose.
        /// </summary>
        public bool InWork { get; protected set; }
        /// <summary>
        /// Within this class changed only by ManageConnectionAsync and ManageDisconnectAsync. Both
        /// return early when it already holds the target value, so each connect or disconnect event
        /// fires once per transition.
        /// </summary>
        public bool IsConnected { get; protected set; }
        /// <summary>
        /// Local time of the last successful PingAsync; failed pings leave it unchanged.
        /// </summary>
        public DateTime LastPingTime { get; protected set; }
        protected CoreObtadexUdpServer()
        {
        }
        #region GlobalEvents
        public event WorkSpaceEventHandler? OnWorkSpaceAsync;

        /// <summary>
        /// Event that is being invoked when client connected
        /// </summary>
        public event ConnectedEventHandler? OnConnectedAsync;

        /// <summary>
        /// Event that is being invoked when client disconnected
        /// </summary>
        public event DisconnectedEventHandler? OnDisconnectedAsync;

        #endregion

        /// <summary>
        /// Set by Start before the socket is created and not cleared by Dispose or by a failed
        /// start, so any later Start on this instance throws.
        /// </summary>
        public bool IsStarted { get; protected set; }
        /// <summary>
        /// Port actually bound, read back from the socket after Bind. With Options.ServerPort 0
        /// this is the port the operating system picked.
        /// </summary>
        public int Port { get; protected set; }
        /// <summary>
        /// Runs Start synchronously, so its exceptions reach the caller, then launches WorkingAsync
        /// on the thread pool without awaiting it. The returned task completes as soon as the
        /// socket is bound, and failures inside the ping loop are only logged there.
        /// </summary>
        public async Task InitializeAsync()
        {
            try
            {
                Start();
                Task.Run(WorkingAsync);

            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Creates an auto-reset timer that calls TimeToStatistic every 1000 ms on a thread-pool
        /// thread. The method contains no await, so it finishes before returning even though it is
        /// async void.
        /// </summary>
        public async void InitialStatistician()
        {
            StatisticTimer = new System.Timers.Timer();
            StatisticTimer.Interval = TimeSpan.FromSeconds(1).TotalMilliseconds;
            StatisticTimer.AutoReset = true;
            StatisticTimer.Elapsed += TimeToStatistic;
            StatisticTimer.Start();
        }

        /// <summary>
        /// Stops, closes and drops the timer. When no timer exists it returns without action, so
        /// Dispose can call it after an earlier stop.
        /// </summary>
        public async void StopStatistician()
        {
            if (StatisticTimer != null)
            {
                StatisticTimer.Stop();
                StatisticTimer.Close();
                StatisticTimer = null;
            }
        }

        public uint ElapsedSeconds { get; set; }
        /// <summary>
        /// Running total of bytes sent, incremented under SendByteRateLock by StatSendedRequest.
        /// Nothing in this class resets it, so a per-second rate has to come from differences
        /// between readings.
        /// </summary>
        public ulong SendByteRateCounter { get; set; }
        public ulong ReadByteRateCounter { get; set; }
        /// <summary>
        /// Timer callback. It moves the per-second records out of SendedRequests and ReadedRequests
        /// under their own locks, then rebuilds the two size maps under StatLock; copying first
        /// keeps senders waiting on the small locks only for the copy. For example, three
        /// PingRequest sends of 40, 40 and 41 bytes within a second give
        /// SendedRequestDic[PingRequest] = [40, 40, 41], while a silent second leaves both maps
        /// empty.
        /// </summary>
        private void TimeToStatistic(object? sender, EventArgs e)
        {

            try
            {
                //Выгружаем данные
                List<ProcessedRequest> sendRequests;
                List<ProcessedRequest> readRequests;

                //Read
                lock (ReadedRequestStatLock)
                {
                    // Copy and clear happen under one lock hold, so a record added concurrently
                    // lands in either this tick or the next and is never lost or counted twice.
                    readRequests = new List<ProcessedRequest>(ReadedRequests);
                    ReadedRequests.Clear();
                    
                }
                //Send
                lock (SendedRequestStatLock)
                {
                    sendRequests = new List<ProcessedRequest>(SendedRequests);
                    SendedRequests.Clear();
                    
                }
                //Добавляем данные

                lock (StatLock)
                {
                    // Only the last second's sizes are kept.
                    SendedRequestDic.Clear();
                    ReadedRequestDic.Clear();
                    // Groups sizes by request mark, creating a list the first time a mark appears
                    // in this tick.
                    foreach (var processedRequest in sendRequests)
                    {
                        if (!SendedRequestDic.TryGetValue(processedRequest.Name, out var list))
                        {
                            list = new List<uint>();
                            SendedRequestDic.Add(processedRequest.Name, list);
                        }

                        list.Add(processedRequest.Size);
                    }

                    foreach (var processedRequest in readRequests)
                    {
                        if (!ReadedRequestDic.TryGetValue(processedRequest.Name, out var list))
                        {
                            list = new List<uint>();
                            ReadedRequestDic.Add(processedRequest.Name, list);
                        }

                        list.Add(processedRequest.Size);
                    }
                }
                sendRequests.Clear();
                readRequests.Clear();
                sendRequests = null;
                readRequests = null;
            }
            catch (Exception exception)
            {
                Logger.LogError("TimeToStatistic fail: " + exception.Message + " StackTrace:" + exception.StackTrace);
            }
        }

        /// <summary>
        /// Adds the length to the running byte total and appends a per-second record. The ushort
        /// cast cuts the recorded size to 16 bits, so 70000 would be stored as 4464, while the byte
        /// total keeps the full length.
        /// </summary>
        private void StatSendedRequest(RequestMarkEnum name, int length)
        {
            lock (SendByteRateLock)
            {
                SendByteRateCounter += (ulong)length;
            }
            lock (SendedRequestStatLock)
            {
                SendedRequests.Add(new ProcessedRequest { Name = name, Size = (ushort)length });
            }
        }

        /// <summary>
        /// Receive-side counterpart of StatSendedRequest, with its own locks, feeding
        /// ReadByteRateCounter and ReadedRequests.
        /// </summary>
        private void StatReadedRequest(RequestMarkEnum name, int length)
        {
            lock (ReadByteRateLock)
            {
                ReadByteRateCounter += (ulong)length;
            }
            lock (ReadedRequestStatLock)
            {
                ReadedRequests.Add(new ProcessedRequest { Name = name, Size = (ushort)length });
            }
        }

        /// <summary>
        /// Maps an incoming request type to its handler; a derived class overrides this to serve
        /// more types. An unknown type throws, and GetResponse turns that into a failed response
        /// carrying the same RequestId.
        /// </summary>
        public virtual async Task<WebResponse> ManageRequest(WebRequest webRequest, IPEndPoint RemoteEndPoint)
        {

            switch ((RequestMarkEnum)webRequest.Type)
            {
                case RequestMarkEnum.PingRequest:
                    return await ManagePingRequest();

                case RequestMarkEnum.SpeedTestRequest:
                    {
                        // Data holds a BinaryPack-serialized SpeedTestRequest; a malformed payload
                        // throws out to GetResponse.
                        return ManageSpeedTestRequest(BinaryConverter.Deserialize<SpeedTestRequest>(webRequest.Data!));
                    }

                default:
                    throw new Exception($"Can't initialize request for: {webRequest.Type}");
            }
        }

        /// <summary>
        /// Answers a ping with a serialized PingResponse whose Ok is true; GetResponse then
        /// attaches the calling RequestId.
        /// </summary>
        protected virtual async Task<WebResponse> ManagePingRequest()
        {
            PingResponse PingResponse = new PingResponse();
            PingResponse.Ok = true;
            return new WebResponse
            {
                Data = BinaryConverter.Serialize(PingResponse),
            };
        }
        /// <summary>
        /// Completes the waiter registered for CallingRequestId with the raw response bytes. An id
        /// that is no longer registered, as after a timeout, drops the reply. The IsCompleted check
        /// together with the empty catch turns a second reply to the same id, such as the answer to
        /// a doubled send, into a no-op.
        /// </summary>
        private void ManageResponseRequest(byte[] requestData, Guid CallingRequestId)
        {
            try
            {
                if (DictionaryResponseTask.TryGetValue(CallingRequestId, out var tcs) && !tcs.Task.IsCompleted)
                {
                    tcs.SetResult(requestData);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Echoes the received payload back. FastAnswer makes GetResponseAndSend send the reply as
        /// one datagram even when batching is the default.
        /// </summary>
        protected WebResponse ManageSpeedTestRequest(SpeedTestRequest request)
        {
            SpeedTestResponse result = new SpeedTestResponse();

            try
            {
                result.data = request.data;
                result.Ok = true;
            }
            catch (Exception e)
            {
                Logger.LogWarning("ManageSpeedTestRequest Fail: " + e.Message + " StackTrace:" + e.StackTrace);
                result.Ok = false;
                result.ErrorString = e.Message;
            }
            return new WebResponse
            {
                Data = BinaryConverter.Serialize(result),
                FastAnswer = true,
            };
        }

        #endregion

        #region Server

        /// <summary>
        /// Loop flag for RefrainReceive and RefrainTraficSend. Start sets it after binding, Dispose
        /// clears it, and each loop checks it once per pass.
        /// </summary>
        private bool RefrainServer { get; set; }

        /// <summary>
        /// Prepares the spin waits (1000 microseconds each) and the statistics timer, then refuses
        /// a second start. It binds the dual-stack socket to Options.ServerPort, creates the
        /// processing and send pools and launches the receive loop, plus the pacing loop when
        /// Options.TraficControl is on. Errors are logged and rethrown.
        /// </summary>
        public void Start()
        {
            try
            {
                InitialDefaultBusyWaiter(1000);
                InitialBusyWaiter(1000);
                InitialStatistician();
                if (IsStarted){
                    throw new Exception("Server already started");
                }

                IsStarted = true;
                Logger.LogTrace("Server starting...");

                // An IPv6 datagram socket with IPv6Only off also takes IPv4 traffic, which arrives
                // as IPv4-mapped IPv6 addresses; ProcessingRequest maps those back to IPv4.
                Socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);
                Socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
                Socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.TcpKeepAliveTime, 46);
                // Windows-only socket option; on other systems the call is skipped.
                if (OperatingSystem.IsWindows()) Socket.SetIPProtectionLevel(IPProtectionLevel.Unrestricted);
                // Both kernel buffers are sized from Options.ReceiveBufferSize.
                Socket.ReceiveBufferSize = Options.ReceiveBufferSize;
                Socket.SendBufferSize = Options.ReceiveBufferSize;
                // These timeouts govern synchronous Send and Receive calls; the ReceiveFromAsync
                // and SendToAsync calls used in this class are not bounded by them.
                Socket.ReceiveTimeout = 1000;
                Socket.SendTimeout = 500;
                Socket.Bind(new IPEndPoint(IPAddress.IPv6Any, Options.ServerPort));
                Port = (Socket.LocalEndPoint as IPEndPoint).Port;

                RefrainServer = true;

                SendCounter = 0;


                // ArrayPool.Create caps pooled arrays at Options.BufferSize bytes and keeps at
                // most Options.MaxPooledObjects per size bucket. Larger rents get fresh arrays
                // that the pool does not keep.
                processingBufferPool = System.Buffers.ArrayPool<byte>.Create(Options.BufferSize, Options.MaxPooledObjects);
                sendBufferPool = System.Buffers.ArrayPool<byte>.Create(Options.BufferSize, Options.MaxPooledObjects);

                // Started without awaiting; the loop runs until RefrainServer is cleared.
                Task.Run(RefrainReceive);

                if (Options.TraficControl)
                {
                    // The counter frequency is read before the pacing loop starts because
                    // TraficBusyWait scales every wait by it; with 0, every wait would be zero
                    // ticks long.
                    Kernel32.QueryPerformanceFrequency(out frequency);

                    Shakal = Options.Shakal;
                    TraficLimitVariants = Options.TraficLimitVariants;
                    Task.Run(RefrainTraficSend);
                }

                Logger.LogInformation("Server started");
            }
            catch (Exception e)
            {
                // IsStarted may already be true here, so after a failure past that point this
                // instance cannot be started again.
                Logger.LogError(e, LoggerHelper.GetFailed("Start"));
                throw;
            }
        }

        /// <summary>
        /// Returns the cached endpoint for a sender, or creates and caches one. The key is a
        /// private copy of the address bytes, so the stored key does not depend on the
        /// SocketAddress object the receive loop passed in.
        /// </summary>
        private IPEndPoint? GetEndPoint(SocketAddress receivedAddress)
        {
            if (!_endpointLookup.TryGetValue(receivedAddress, out var endPoint)){
                endPoint = (_endpointFactory.Create(receivedAddress) as IPEndPoint)!;
                var socketAddress = new SocketAddress(receivedAddress.Family, receivedAddress.Size);
                receivedAddress.Buffer.CopyTo(socketAddress.Buffer);
                _endpointLookup[socketAddress] = endPoint;


            }
            
            return (IPEndPoint)endPoint;
        }
        /// <summary>
        /// Receive loop. Each datagram lands in one 2048-byte array that is reused for every
        /// receive, so its bytes are copied into a pooled array before the next receive can
        /// overwrite them. The copy and the sender's endpoint then go to ProcessingRequest on their
        /// own task.
        /// </summary>
        async Task RefrainReceive()
        {
            byte[] receiveBuffer = new byte[2048];
            Memory<byte> receiveBufferMemory = receiveBuffer;

            while (RefrainServer)
            {
                int count;
                
                try
                {
                    // ReceiveFromAsync writes the sender's address into this object.
                    var receivedAddress = new SocketAddress(Socket.AddressFamily);


                    count = await Socket.ReceiveFromAsync(receiveBufferMemory, default, receivedAddress);
                    // The rented array can be longer than count, for example 512 bytes for a
                    // 300-byte datagram. Its extra bytes are zero because arrays go back cleared,
                    // and ProcessingRequest deserializes the whole array, trailing zeros included.
                    byte[] processingBuffer = processingBufferPool.Rent(count);
                    Buffer.BlockCopy(receiveBuffer, 0, processingBuffer, 0, count);

                    IPEndPoint? RemoteEndPoint = GetEndPoint(receivedAddress);


                    // Fire-and-forget: datagrams are processed concurrently, so replies can leave
                    // in a different order from the requests. ProcessingRequest owns the pooled
                    // copy from here and returns it.
                    Task.Run(async () => await ProcessingRequest(RemoteEndPoint, processingBuffer));


                }
                catch (Exception e)
                {
                    // Any receive failure is logged and the loop goes on. Once Dispose has cleared
                    // RefrainServer and closed the socket, the failing receive ends the loop at
                    // the next check.
                    Logger.LogError("RefrainReceive fail: " + e.Message + " StackTrace:" + e.StackTrace);
                    continue;
                }
            }
        }

        /// <summary>
        /// Receives through a pooled SocketAsyncEventArgs into a rented staging buffer. On
        /// synchronous completion the result is copied out and the buffer is returned here;
        /// otherwise the task is completed from HandleIOCompleted. The whole staging buffer,
        /// Options.BufferSize bytes or more, is copied, so outputBuffer must be at least that long
        /// or CopyTo throws.
        /// </summary>
        private Task<ReceiveResult> ReceiveAsync(EndPoint remoteEndPoint, SocketFlags socketFlags, Memory<byte> outputBuffer, CancellationToken cancellationToken = default)
        {
            var completionSource = new TaskCompletionSource<ReceiveResult>();

            var rentedBuffer = receiveBufferPool.Rent(Options.BufferSize);
            Memory<byte> bufferMemory = new Memory<byte>(rentedBuffer);

            var eventArgs = socketAsyncEventArgsPool.Get();
            eventArgs.SetBuffer(bufferMemory);
            eventArgs.SocketFlags = socketFlags;
            eventArgs.RemoteEndPoint = remoteEndPoint;
            eventArgs.UserToken = new AsyncReadToken(rentedBuffer, outputBuffer, completionSource, cancellationToken);

            var isPending = Socket.ReceiveFromAsync(eventArgs);

            if (!isPending)
            {
                eventArgs.MemoryBuffer.CopyTo(outputBuffer);
                var metadata = new ReceiveResult(eventArgs, outputBuffer, eventArgs.BytesTransferred, eventArgs.RemoteEndPoint);

                receiveBufferPool.Return(rentedBuffer, true);
                
                return Task.FromResult(metadata);
            }

            return completionSource.Task;
        }

        /// <summary>
        /// Decodes one datagram into a WebPacket and answers each request in it. Several requests
        /// run in parallel tasks that are awaited together, while a single one runs inline.
        /// Decoding errors, an empty Requests array or a null endpoint end in the catch and are
        /// only logged, and the finally block returns the pooled buffer in every case.
        /// </summary>
        protected async Task ProcessingRequest(IPEndPoint? RemoteEndPoint, byte[] packetBytes)
        {
            try
            {
                if (packetBytes.Length == 0)
                    throw new Exception("Packet bytes: 0");

                WebPacket webPacket = BinaryConverter.Deserialize<WebPacket>(packetBytes);

                if (webPacket == null)
                    throw new Exception("webPacket is null");

                if (RemoteEndPoint.Address.IsIPv4MappedToIPv6)
                {
                    // The endpoint object is shared with the cache in GetEndPoint, so this
                    // conversion stays in place for every later datagram from the same sender.
                    RemoteEndPoint.Address = RemoteEndPoint.Address.MapToIPv4();
                }

                if (webPacket.Requests.Length > 1)
                {
                    Task?[] responseTask = new Task[webPacket.Requests.Length];
                    for (int i = 0; i < webPacket.Requests.Length; i++)
                    {
                        WebRequest webRequest = webPacket.Requests[i];
                        // webRequest is declared inside the loop, so each lambda captures its own
                        // request rather than the last one.
                        responseTask[i] = Task.Run(async () => await GetResponseAndSend(webRequest, RemoteEndPoint));
                    }
                    // WhenAll waits for every reply task. If any fails, the first exception
                    // reaches the catch and is logged, while the others still run to completion.
                    await Task.WhenAll(responseTask);
                }
                else
                {
                    WebRequest webRequest = webPacket.Requests[0];
                    await GetResponseAndSend(webRequest, RemoteEndPoint);
                }
                
                webPacket.Requests = null;
                webPacket = null;
            }
            catch (Exception e)
            {
                Logger.LogError("ProcessingRequest fail: " + e.Message + " " + packetBytes.Length + " StackTrace:" + e.StackTrace);
            }
            finally
            {
              processingBufferPool.Return(packetBytes, true);
            }
        }


        /// <summary>
        /// Routes one decoded request. A ResponseRequest only completes the local waiter and sends
        /// nothing; anything else is answered via GetResponse. When the response has NeedAnswer
        /// set, its data go back as a ResponseRequest carrying the original RequestId, so the
        /// remote sender's waiter can match it.
        /// </summary>
        private async Task GetResponseAndSend(WebRequest webRequest, IPEndPoint RemoteEndPoint)
        {
            if (DetailedLogs)
            {
                Logger.LogInformation("New request: " + ((RequestMarkEnum)webRequest.Type).ToString() + " from: " + RemoteEndPoint.ToString());
             }
            else
            {
                if (Options.QuantumLogs)
                {
                    // Writes a fixed marker per request instead of the detailed line.
                    QuantumLogger.LogDebug("0");
                }
            }


            if (webRequest.Type == (int)RequestMarkEnum.ResponseRequest)
            {
                ManageResponseRequest(webRequest.Data, webRequest.RequestId);
                return;
            }

            WebResponse webResponse = await GetResponse(webRequest, RemoteEndPoint);

            if (webResponse.NeedAnswer)
            {
                var responseRequest = GenerateRequest(webResponse.Data, (ushort)RequestMarkEnum.ResponseRequest, webResponse.CallingRequestId);
                // FastAnswer forces a lone datagram, overriding DefaultSinglePacketMode, so the
                // reply skips the LogisticRequest path.
                if (webResponse.FastAnswer)
                {
                    responseRequest.DefaultSinglePacketMode = false;
                    responseRequest.SinglePacket = true;
                }
                // No acknowledgement is awaited, and a lost reply is not resent from here.
                await SendRequestAsyncNoResponse(responseRequest, RemoteEndPoint);
            }
        }
        /// <summary>
        /// Wraps ManageRequest so every outcome carries the caller's RequestId. On success the id
        /// is copied into CallingRequestId, and an exception becomes WebResponse.GetFailed with
        /// that id.
        /// </summary>
        protected async Task<WebResponse> GetResponse(WebRequest webRequest, IPEndPoint RemoteEndPoint)
        {
            try
            {
                WebResponse webResponse = await ManageRequest(webRequest, RemoteEndPoint);
                webResponse.CallingRequestId = webRequest.RequestId;

                return webResponse;
            }
            catch (Exception e)
            {
                Logger.LogError(e, e.Message);
                return WebResponse.GetFailed(e, webRequest.RequestId);
            }
        }

        /// <summary>
        /// Sends through a caller-supplied SocketAsyncEventArgs after copying the data into a
        /// rented buffer of at least Options.BufferSize bytes, so input longer than the rented
        /// array makes CopyTo throw. clientArgs must already carry the destination in
        /// RemoteEndPoint. A synchronous completion returns the buffer here; a pending one is
        /// finished, and its buffer returned, in HandleIOCompleted.
        /// </summary>
        private Task<int> SendAsync(SocketAsyncEventArgs clientArgs, byte[] inputArray, SocketFlags socketFlags, CancellationToken cancellationToken = default)
        {
            var tcs = new TaskCompletionSource<int>();
            Memory<byte> inputBuffer = new Memory<byte>(inputArray);

            var rentedBuffer = sendBufferPool.Rent(Options.BufferSize);
            Memory<byte> rentedMemory = new Memory<byte>(rentedBuffer);

            inputBuffer.CopyTo(rentedMemory);

            clientArgs.SetBuffer(rentedMemory);
            clientArgs.SocketFlags = socketFlags;
            clientArgs.UserToken = new AsyncWriteToken(rentedBuffer, inputBuffer, tcs, cancellationToken);

            var isPending = Socket.SendToAsync(clientArgs);

            if (!isPending)
            {
                var bytesTransferred = clientArgs.BytesTransferred;
                sendBufferPool.Return(rentedBuffer, true);

                return Task.FromResult(bytesTransferred);
            }

            return tcs.Task;
        }
        /// <summary>
        /// Completion callback for pooled socket operations, dispatched on LastOperation and
        /// reading the token stored by SendAsync or ReceiveAsync. Sends use the TrySet calls, while
        /// receives use the Set calls, which throw if the task was already completed; both return
        /// their rented buffer afterwards. Operation kinds this class does not start throw.
        /// </summary>
        private void HandleIOCompleted(object? sender, SocketAsyncEventArgs eventArgs)
        {
            var shouldShutdown = false;

            switch (eventArgs.LastOperation)
            {
                case SocketAsyncOperation.SendTo:
                    {
                        var userToken = (AsyncWriteToken)eventArgs.UserToken;

                        if (userToken.CancellationToken.IsCancellationRequested)
                        {
                            userToken.CompletionSource.TrySetCanceled();
                        }
                        else if (eventArgs.SocketError != SocketError.Success)
                        {
                            userToken.CompletionSource.TrySetException(new SocketException((int)eventArgs.SocketError));
                        }
                        else
                        {
                            userToken.CompletionSource.TrySetResult(eventArgs.BytesTransferred);
                        }

                        sendBufferPool.Return(userToken.RentedBuffer, true);

                        break;
                    }

                case SocketAsyncOperation.ReceiveFrom:
                    {
                        var userToken = (AsyncReadToken)eventArgs.UserToken;

                        if (userToken.CancellationToken.IsCancellationRequested)
                        {
                            userToken.CompletionSource.SetCanceled();
                        }
                        else if (eventArgs.SocketError != SocketError.Success)
                        {
                            userToken.CompletionSource.SetException(new SocketException((int)eventArgs.SocketError));
                        }
                        else
                        {
                            // Copies the whole staging buffer, not only BytesTransferred bytes,
                            // into the caller's buffer; ReceiveResult carries the real count.
                            eventArgs.MemoryBuffer.CopyTo(userToken.UserBuffer);
                            var result = new ReceiveResult(eventArgs, userToken.UserBuffer, eventArgs.BytesTransferred, eventArgs.RemoteEndPoint);
                            userToken.CompletionSource.SetResult(result);
                        }

                        receiveBufferPool.Return(userToken.RentedBuffer, true);

                        break;
                    }

                case SocketAsyncOperation.Disconnect:
                    shouldShutdown = true;
                    break;

                case SocketAsyncOperation.None:
                case SocketAsyncOperation.Accept:
                case SocketAsyncOperation.Connect:
                case SocketAsyncOperation.Receive:
                case SocketAsyncOperation.ReceiveMessageFrom:
                case SocketAsyncOperation.Send:
                case SocketAsyncOperation.SendPackets:
                    throw new NotSupportedException();

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public async Task<bool> GetIsConnected()
        {
            return IsConnected;
        }
        /// <summary>
        /// Infinity method
        /// </summary>
        /// <returns></returns>
        public virtual async Task WorkingAsync()
        {
            // Connection-watch loop: pings CoreEndPointTo with a one-second timeout every
            // Options.PingDelay. It raises the disconnect event on the first failed ping and the
            // connect event on the first success after that, both edge-triggered through
            // IsConnected. If a handler throws, the catch skips the delay and the next ping
            // follows at once.
            InWork = true;
            while (InWork)
            {
                try
                {
                    
                    if (!await Ping())
                    {
                        Logger.LogWarning("Ping failed");
                        await ManageDisconnectAsync();
                        await Task.Delay(Options.PingDelay);
                        continue;
                    }
                    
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
        /// Raises OnDisconnectedAsync only on a change from connected to disconnected. With several
        /// subscribers, the multicast call runs all of them but only the task of the last one is
        /// awaited.
        /// </summary>
        public async Task ManageDisconnectAsync()
        {
            if (!IsConnected)
                return;
            
            IsConnected = false;
            
            if (OnDisconnectedAsync != null)
            {
                await OnDisconnectedAsync(this, new DisconnectedEventArgs());
            }
        }


        /// <summary>
        /// Connect-side twin of ManageDisconnectAsync. The flag is set before the event, so a
        /// handler sees IsConnected as true.
        /// </summary>
        public async Task ManageConnectionAsync()
        {
            if (IsConnected)
                return;

            IsConnected = true;

            if (OnConnectedAsync != null)
            {
                await OnConnectedAsync(this, new ConnectedEventArgs());
            }
        }
        #region Requests
        /// <summary>
        /// Same as Ping but with a 500 ms timeout, against CoreEndPointTo or the given endpoint.
        /// </summary>
        public async Task<bool> FastPing()
        {
            var timeOut = TimeSpan.FromMilliseconds(500);
            return await PingAsync(Options.CoreEndPointTo, timeOut);
        }
        public async Task<bool> FastPing(IPEndPoint EndPointTo)
        {
            var timeOut = TimeSpan.FromMilliseconds(500);
            return await PingAsync(EndPointTo, timeOut);
        }


        /// <summary>
        /// Ping PingRequest and return status: false is fail
        /// </summary>
        /// <returns></returns>
        public async Task<bool> Ping()
        {
            // One attempt with a one-second timeout against Options.CoreEndPointTo.
            var timeOut = TimeSpan.FromSeconds(1);
            return await PingAsync(Options.CoreEndPointTo, timeOut);
        }
        /// <summary>
        /// Ping PingRequest on endpoint return status: false is fail
        /// </summary>
        /// <param name="EndPointTo"></param>
        /// <returns></returns>
        public async Task<bool> Ping(IPEndPoint EndPointTo)
        {
            // One attempt with a one-second timeout against the given endpoint.
            var timeOut = TimeSpan.FromSeconds(1);
            return await PingAsync(EndPointTo, timeOut);
        }


        /// <summary>
        /// Sends one PingRequest as a lone datagram, twice back to back through the assurance path,
        /// and waits up to pingTimeOut for a reply to either copy. It returns false on a send
        /// failure, timeout, empty reply or remote error string; the remote error is logged in an
        /// exception prefixed with "|OS|". Only a success updates LastPingTime.
        /// </summary>
        public async Task<bool> PingAsync(IPEndPoint EndPointTo, TimeSpan pingTimeOut)
        {
            PingRequest PingRequestData = null;
            WebResponse WebResponse = null;
            PingResponse PingResponse = null;
            try
            {
                PingRequestData = new PingRequest();

                var request = GenerateRequest(
                    BinaryConverter.Serialize(PingRequestData),
                    (ushort)RequestMarkEnum.PingRequest
                    );
                // Turning DefaultSinglePacketMode off lets SinglePacket decide, so the ping goes
                // through PrepareSend rather than the batching path.
                request.DefaultSinglePacketMode = false;
                request.SinglePacket = true;
                WebResponse = await SendRequestAsyncAssuranceControl(request,1,pingTimeOut, EndPointTo);

                if (WebResponse.Exception != null)
                {
                    throw WebResponse.Exception;
                }
                PingResponse = BinaryConverter.Deserialize<PingResponse>(WebResponse.Data!);
                if (!string.IsNullOrWhiteSpace(PingResponse.ErrorString))
                {
                    throw new Exception("|OS|" + PingResponse.ErrorString);
                }

                LastPingTime = DateTime.Now;


                PingRequestData = null;
                WebResponse = null;
                PingResponse = null;
                
                
                return true;
            }
            catch (Exception e)
            {
                Logger.LogWarning("Ping failed: " + e.Message + " StackTrace:" + e.StackTrace);

                PingRequestData = null;
                WebResponse = null;
                PingResponse = null;
                return false;
            }
        }


        public async Task<Result<double>> SpeedTest()
        {
            return await SpeedTestAsync(Options.CoreEndPointTo);
        }
        public async Task<Result<double>> SpeedTest(IPEndPoint EndPointTo)
        {
            return await SpeedTestAsync(EndPointTo);
        }
        /// <summary>
        /// Round-trip probe that sends a payload of Mtu - 28 bytes as one datagram (two copies),
        /// waits up to 500 ms and checks that the echo matches byte for byte. With the default 576
        /// the payload is 548 bytes. The result is the elapsed wall-clock time in milliseconds from
        /// just before serialization to the reply, and a timeout, remote error or mismatch yields a
        /// failed Result.
        /// </summary>
        public async Task<Result<double>> SpeedTestAsync(IPEndPoint EndPointTo, ushort Mtu = MinMTU)
        {
            SpeedTestRequest SpeedTestRequestData = null;
            WebResponse WebResponse = null;
            SpeedTestResponse SpeedTestResponse = null;
            try
            {
                SpeedTestRequestData = new SpeedTestRequest(Mtu - MinRequestSize - MinPacketSize);
                DateTime Start = DateTime.Now;

                var request = GenerateRequest(
                    BinaryConverter.Serialize(SpeedTestRequestData),
                    (ushort)RequestMarkEnum.SpeedTestRequest
                    );

                request.DefaultSinglePacketMode = false;
                request.SinglePacket = true;

                WebResponse = await SendRequestAsyncAssuranceControl(request, 1, TimeSpan.FromMilliseconds(500), EndPointTo);
                
                //Until get ack
                DateTime End = DateTime.Now;
                if (WebResponse.Exception != null)
                {
                    throw WebResponse.Exception;
                }
                SpeedTestResponse = BinaryConverter.Deserialize<SpeedTestResponse>(WebResponse.Data!);

                if (!string.IsNullOrWhiteSpace(SpeedTestResponse.ErrorString))
                {
                    throw new Exception("|OS|" + SpeedTestResponse.ErrorString);
                }
                if (!SpeedTestRequestData.data.SequenceEqual(SpeedTestResponse.data))
                {
                    throw new Exception("data corruption");
                }
                Logger.LogDebug("SpeedTest done");

                SpeedTestRequestData = null;
                WebResponse = null;
                SpeedTestResponse = null;

                return Result.Ok((End - Start).TotalMilliseconds);
            }
            catch (Exception e)
            {
                Logger.LogWarning("SpeedTest failed: " + e.Message + " StackTrace:" + e.StackTrace);

                SpeedTestRequestData = null;
                WebResponse = null;
                SpeedTestResponse = null;

                return Result.Fail<double>(e);
            }
        }


        public async Task<Result<ushort>> MtuTest(bool local = false)
        {
            return await MtuTestAsync(Options.CoreEndPointTo, local);
        }
        public async Task<Result<ushort>> MtuTest(IPEndPoint EndPointTo, bool local = false)
        {
            return await MtuTestAsync(EndPointTo, local);
        }


        /// <summary>
        /// Finds a usable MTU. In fixed mode it returns FixMTUValue; otherwise it tries
        /// BestIpMaster.MtuPingTest on the address and returns that value on success. Failing that,
        /// it probes downward with echoed speed-test payloads.
        /// </summary>
        public async Task<Result<ushort>> MtuTestAsync(IPEndPoint EndPointTo, bool local = false)
        {
            // Probe start value. Each step below subtracts 50 before sending, so the first size
            // tried is 1472.
            ushort ResultMTU = 1522;
            try
            {
                if (FixMTU)
                    return Result.Ok(FixMTUValue);

                {
                    Result<ushort> BestMtuTest = await BestIpMaster.MtuPingTest(EndPointTo.Address);
                    if (BestMtuTest.IsSuccess)
                        return Result.Ok(BestMtuTest.Value);
                }

                

                //SpeedTest расчитан на MTU = 576 но в любом случае мы продолжим попытки если 576 потерпит неудачу
                //576 - MTU из RFC
                //555 - MTU, допускающий сборку
                //508 - MTU для IPv6 пакетов
                for (var I = 0; I < 20; I++)
                {
                    // Twenty steps of 50 try 1472, 1422 and so on down to 522. Each step sends a
                    // payload of ResultMTU - 28 bytes (1444 at first, 494 at last) in one
                    // datagram, with one attempt, no doubled copy and a 500 ms wait, and the first
                    // intact echo decides the result.
                    ResultMTU -= 50;
                    var SpeedTestRequestData = new SpeedTestRequest(ResultMTU - MinRequestSize - MinPacketSize);

                    var request = GenerateRequest(
                        BinaryConverter.Serialize(SpeedTestRequestData),
                        (ushort)RequestMarkEnum.SpeedTestRequest
                        );
                    
                    request.DefaultSinglePacketMode = false;
                    request.SinglePacket = true;

                    // With a count this overload goes to SendRequestAssuranceTryAsync with the
                    // doubled send off, so each size is sent once.
                    var WebResponse = await SendRequestAsyncControl(request, 1, TimeSpan.FromMilliseconds(500), EndPointTo);
                    if (WebResponse.Exception == null)
                    {
                        var SpeedTestResponse = BinaryConverter.Deserialize<SpeedTestResponse>(WebResponse.Data!);
                        if (string.IsNullOrWhiteSpace(SpeedTestResponse.ErrorString))
                            if (SpeedTestRequestData.data.SequenceEqual(SpeedTestResponse.data))
                            {
                                Logger.LogDebug("MtuTestAsync done");
                                SpeedTestRequestData = null;
                                WebResponse = null;
                                SpeedTestResponse = null;
                                return Result.Ok(ResultMTU);
                            }


                    }
                }

                // Reached when all twenty sizes failed or timed out.
                throw new Exception("Mtu was never found");
            }
            catch (Exception e)
            {
                Logger.LogWarning("MtuTestAsync failed: " + e.Message + " StackTrace:" + e.StackTrace);
                
                return Result.Fail<ushort>(e);
            }
        }

        /// <summary>
        /// Rates an endpoint: a speed test at the default 576 MTU gives Delay in milliseconds, then
        /// MtuTestAsync gives MTU. The first failing step aborts and becomes the failed Result.
        /// </summary>
        public async Task<Result<CandidateIp>> ComplexTest(IPEndPoint endPoint, bool local = false)
        {
            try
            {
                var SpeedTest = await SpeedTestAsync(endPoint);
                if (!SpeedTest.IsSuccess)
                {
                    throw SpeedTest.Exception;
                }
                var MTU = await MtuTestAsync(endPoint, local);
                if (!MTU.IsSuccess)
                {
                    throw MTU.Exception;
                }
                return Result.Ok(new CandidateIp
                {
                    EndPoint = endPoint,
                    Delay = SpeedTest.Value,
                    MTU = MTU.Value
                });
            }
            catch (Exception e)
            {
                Logger.LogWarning("ComplexTest failed: " + e.Message + " StackTrace:" + e.StackTrace);


                return Result.Fail<CandidateIp>(e);
            }
        }


        /// <summary>
        /// Fires 1000 SpeedTestAsync calls of the given MTU without awaiting them, spinning
        /// DefaultBusyWait between launches (1000 microseconds once Start has run), so the loop
        /// lasts about a second. Ok is returned as soon as the last call is launched, and the
        /// probes' own outcomes are only logged by SpeedTestAsync.
        /// </summary>
        public async Task<Result> TraficTest(IPEndPoint endPoint, ushort MTU)
        {
            try
            {

                for (var i = 0; i < 1000; i++)
                {
                    _ = Task.Run(async () =>
                    {
                        return await SpeedTestAsync(endPoint, MTU);
                    });
                    DefaultBusyWait();
                }



                return Result.Ok();
            }
            catch (Exception e)
            {
                Logger.LogWarning("TraficTest failed: " + e.Message + " StackTrace:" + e.StackTrace);

                return Result.Fail(e);
            }
        }

        #endregion

        #region BusyWaiter

        #region DefaultBusyWaiter

        /// <summary>
        /// Converts a microsecond interval to Stopwatch ticks for DefaultBusyWait. With a
        /// Stopwatch.Frequency of 10000000 the scale is 10, so 1000 microseconds become 10000
        /// ticks. The method contains no await, so it completes before returning.
        /// </summary>
        public async void InitialDefaultBusyWaiter(int microseconds)
        {
            double scaleFactor = Stopwatch.Frequency / 1000000.0;
            defaultDesiredTicks = (long)(microseconds  * scaleFactor);

        }

        #endregion

        #region BusyWaiter

        /// <summary>
        /// Same conversion, stored for BusyWait.
        /// </summary>
        public async void InitialBusyWaiter(int microseconds)
        {
            double scaleFactor = Stopwatch.Frequency / 1000000.0;
            desiredTicks = (long)(microseconds * scaleFactor);

        }
        #endregion

        /// <summary>
        /// Spins after a paced send for lenght * 1000000 / limit microseconds minus 200, the time
        /// the packet takes at limit bytes per second. For example, 1250 bytes at 625000 gives 2000
        /// - 200 = 1800 microseconds, while 100 bytes at 1250000 gives 80 - 200, below 1, so there
        /// is no wait. The multiplication is done in int and overflows from 2148 bytes: 2148 *
        /// 1000000 wraps to a negative value, and the method returns without waiting.
        /// </summary>
        public async Task TraficBusyWait(int lenght, int limit)
        {
            int microseconds = lenght * 1000000 / limit  - 200;
            if (microseconds < 1)
                return;

            Kernel32.QueryPerformanceCounter(out var start);

            // Converts microseconds to performance-counter ticks. With frequency 10000000 and 1800
            // microseconds, that is 18000 ticks past start.
            long waitTicks = frequency * microseconds / 1000000;

            long targetTicks = start + waitTicks;
            // For waits over 15 ms it first yields with Task.Delay(1), which can take longer than
            // 1 ms. The spin then runs only until the target computed from start, so that delay
            // counts toward the total.
            if (microseconds > 15000)
                await Task.Delay(1);
            long counter;
            do
            {
                Kernel32.QueryPerformanceCounter(out counter);
            } while (counter < targetTicks);
        }

        /// <summary>
        /// Spin length in Stopwatch ticks. It is 0 until InitialDefaultBusyWaiter runs, in which
        /// case DefaultBusyWait returns after one timestamp read.
        /// </summary>
        long defaultDesiredTicks = 0;
        /// <summary>
        /// Blocks the calling thread in a tight loop for defaultDesiredTicks, occupying a core
        /// throughout. Its callers are the idle pacing loop, the numbered send loop, TraficTest and
        /// the SocketAsyncEventArgs send path, which spins while holding _sendLock.
        /// </summary>
        public void DefaultBusyWait()
        {
            long startTicks = Stopwatch.GetTimestamp();
            
            long currentTicks;
            do
            {
                currentTicks = Stopwatch.GetTimestamp();
            }
            while (currentTicks - startTicks < defaultDesiredTicks);
        }


        /// <summary>
        /// Spin length for BusyWait, set by InitialBusyWaiter.
        /// </summary>
        long desiredTicks = 0;
        public void BusyWait()
        {
            long startTicks = Stopwatch.GetTimestamp();

            long currentTicks;
            do
            {
                currentTicks = Stopwatch.GetTimestamp();
            }
            while (currentTicks - startTicks < desiredTicks);
        }

        #endregion

        #region RequestSend
        /// <summary>
        /// Rule for this overload family: when request.DefaultSinglePacketMode is true,
        /// Options.DefaultSinglePacketMode chooses between a lone datagram and batching; otherwise
        /// request.SinglePacket does. Overloads without an endpoint use Options.CoreEndPointTo.
        /// These first two make one attempt with the given timeout.
        /// </summary>
        public async Task<WebResponse> SendRequestAsyncControl(WebRequest request, TimeSpan timeSpan)
        {

            if (request.DefaultSinglePacketMode)
                return await SendRequestInternalAsync(request, Options.CoreEndPointTo, timeSpan, Options.DefaultSinglePacketMode);
            else
                return await SendRequestInternalAsync(request, Options.CoreEndPointTo, timeSpan, request.SinglePacket);
        }
        public async Task<WebResponse> SendRequestAsyncControl(WebRequest request, TimeSpan timeSpan, IPEndPoint EndPointTo)
        {

            if (request.DefaultSinglePacketMode)
                return await SendRequestInternalAsync(request, EndPointTo, timeSpan, Options.DefaultSinglePacketMode);
            else
                return await SendRequestInternalAsync(request, EndPointTo, timeSpan, request.SinglePacket);
        }

        /// <summary>
        /// With a count these go to SendRequestAssuranceTryAsync with the doubled send off: up to
        /// Count attempts, each waiting timeSpan.
        /// </summary>
        public async Task<WebResponse> SendRequestAsyncControl(WebRequest request, int Count, TimeSpan timeSpan)
        {

            if (request.DefaultSinglePacketMode)
                return await SendRequestAssuranceTryAsync(request, Options.CoreEndPointTo, Count, timeSpan, Options.DefaultSinglePacketMode, false);
            else
                return await SendRequestAssuranceTryAsync(request, Options.CoreEndPointTo, Count, timeSpan, request.SinglePacket, false);
        }
        public async Task<WebResponse> SendRequestAsyncControl(WebRequest request, int Count, TimeSpan timeSpan, IPEndPoint EndPointTo)
        {
            if (request.DefaultSinglePacketMode)
                return await SendRequestAssuranceTryAsync(request, EndPointTo, Count, timeSpan, Options.DefaultSinglePacketMode, false);
            else
                return await SendRequestAssuranceTryAsync(request, EndPointTo, Count, timeSpan, request.SinglePacket, false);
        }

        /// <summary>
        /// Assurance variants run the same retry loop, but every attempt sends the request twice.
        /// </summary>
        public async Task<WebResponse> SendRequestAsyncAssuranceControl(WebRequest request, int Count, TimeSpan timeSpan, IPEndPoint EndPointTo)
        {
            if (request.DefaultSinglePacketMode)
                return await SendRequestAssuranceTryAsync(request, EndPointTo, Count, timeSpan, Options.DefaultSinglePacketMode, true);
            else
                return await SendRequestAssuranceTryAsync(request, EndPointTo, Count, timeSpan, request.SinglePacket, true);
        }
        public async Task<WebResponse> SendRequestAsyncAssuranceControl(WebRequest request, int Count, TimeSpan timeSpan)
        {
            if (request.DefaultSinglePacketMode)
                return await SendRequestAssuranceTryAsync(request, Options.CoreEndPointTo, Count, timeSpan, Options.DefaultSinglePacketMode, true);
            else
                return await SendRequestAssuranceTryAsync(request, Options.CoreEndPointTo, Count, timeSpan, request.SinglePacket, true);
        }





        /// <summary>
        /// Count without a timeout retries through SendRequestTryAsync, with each attempt waiting
        /// Options.StandartReceiveTimeout.
        /// </summary>
        public async Task<WebResponse> SendRequestAsyncControl(WebRequest request, int Count)
        {

            if (request.DefaultSinglePacketMode)
                return await SendRequestTryAsync(request, Options.CoreEndPointTo, Count, Options.DefaultSinglePacketMode);
            else
                return await SendRequestTryAsync(request, Options.CoreEndPointTo, Count, request.SinglePacket);
        }
        public async Task<WebResponse> SendRequestAsyncControl(WebRequest request, int Count, IPEndPoint EndPointTo)
        {

            if (request.DefaultSinglePacketMode)
                return await SendRequestTryAsync(request, EndPointTo, Count, Options.DefaultSinglePacketMode);
            else
                return await SendRequestTryAsync(request, EndPointTo, Count, request.SinglePacket);
        }


        /// <summary>
        /// Retries a one-attempt send up to Count times. A failed attempt is retried, and on the
        /// last one the exception is thrown rather than returned. A reply without data is also
        /// retried, and on the last attempt the response comes back with an exception set. Count 0
        /// skips the loop and returns the fresh WebResponse made above.
        /// </summary>
        protected async Task<WebResponse> SendRequestTryAsync(WebRequest request, IPEndPoint EndPointTo, int Count, bool SinglePacket)
        {
            WebResponse result = new WebResponse();
            var RequestName = request.Type;
            for (int i = 1; i <= Count; i++)
            {
                result = await SendRequestInternalAsync(request, EndPointTo, SinglePacket);

                if (result.Exception != null)
                {
                    Logger.LogWarning("Fail send " + RequestName.ToString() + " TryCount: " + i.ToString() + " ex: " + result.Exception?.ToString());
                    if (i == Count)
                    {
                        Logger.LogError("Fail send " + RequestName.ToString() + " : " + result.Exception?.ToString());
                        throw result.Exception;
                    }
                    continue;
                }
                else
                {
                    if (result.Data == null)
                    {
                        Logger.LogWarning("Send " + RequestName.ToString() + " WTF?! response data == null. TryCount: " + i.ToString());
                        if (i == Count)
                        {
                            Logger.LogError("Send " + RequestName.ToString() + " WTF?! response data == null, fuck this shit");
                            result.Exception = new Exception("error occurred onno derrucco rorre");
                        }
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            request = null;
            return result;
        }
        /// <summary>
        /// Core send-and-wait with retries. The waiter is registered once for all attempts, so a
        /// late reply to an earlier attempt also satisfies a later wait. Each attempt sends the
        /// request (as a lone datagram through PrepareSend, or through LogisticRequest), sends it
        /// again when Double is true, and waits timeSpan. Only timeouts lead to another attempt;
        /// send failures and empty replies end the call. The waiter is removed and the serialized
        /// bytes are zeroed before the normal return.
        /// </summary>
        protected async Task<WebResponse> SendRequestAssuranceTryAsync(WebRequest request, IPEndPoint EndPointTo, int Count, TimeSpan timeSpan, bool SinglePacket, bool Double)
        {
            if (Socket == null)
            {
                Exception ex = new Exception("Socket not available");
                Logger.LogWarning(ex, "SendRequestAssuranceTryAsync Fail: " + ex.Message + " StackTrace:" + ex.StackTrace);
                return WebResponse.GetFailed(ex, request.RequestId);
            }


            WebResponse webResponse = new WebResponse();
            byte[]? webPacketBytes = null;
            

            // Serialized once and reused by every attempt and by the doubled copy.
            if (SinglePacket)
            {
                WebPacket webPacket = new WebPacket
                {
                    Requests = new WebRequest[] { request }
                };

                webPacketBytes = BinaryConverter.Serialize(webPacket);
            }
            // Registered before the first send, so a reply cannot arrive before its waiter exists.
            TaskCompletionSource<byte[]> tcs = new TaskCompletionSource<byte[]>();
            Task<byte[]> responseTask = tcs.Task;
            // If the RequestId is already registered, TryAdd keeps the existing source and this
            // one is never completed, so every attempt times out.
            DictionaryResponseTask.TryAdd(request.RequestId, tcs);

            for (int i = 1; i <= Count; i++)
            {
                if (SinglePacket)
                {
                    TaskCompletionSource<Result> sendCompletionSource = new TaskCompletionSource<Result>();
                    var SendTask = sendCompletionSource.Task;

                    // ClearAfterFail true routes the truck to SendPacketF, which leaves the bytes
                    // intact after a successful send. That lets the same array go out again for
                    // the doubled copy and each retry, whereas SendPacket would zero it.
                    WebTruck truck = new WebTruck 
                    {
                        webPacketBytes = webPacketBytes,
                        EndPointTo = EndPointTo,
                        ClearAfterFail = true,
                        Mark = (RequestMarkEnum)request.Type,
                        SendStatus = sendCompletionSource,
                        Trafic = request.Trafic,
                    };


                    await PrepareSend(truck);
                    // When the truck was queued for pacing, PrepareSend returns at once, and this
                    // await lasts until the pacing loop has sent it.
                    var SendResult = await SendTask;


                    if (!SendResult.IsSuccess)
                    {
                        DictionaryResponseTask.Remove(request.RequestId, out _);
                        return WebResponse.GetFailed(SendResult.Exception, request.RequestId);
                    }
                }
                else
                {
                    await LogisticRequest(request, EndPointTo);
                }


                // Sends a second identical datagram under the same RequestId. Whichever reply
                // arrives first completes the waiter, and ManageResponseRequest ignores a second
                // reply.
                if (Double)
                {
                    if (SinglePacket)
                    {
                        TaskCompletionSource<Result> doubleCompletionSource = new TaskCompletionSource<Result>();
                        var SendTask = doubleCompletionSource.Task;
                        WebTruck truck2 = new WebTruck
                        {
                            webPacketBytes = webPacketBytes,
                            EndPointTo = EndPointTo,
                            ClearAfterFail = true,
                            Mark = (RequestMarkEnum)request.Type,
                            SendStatus = doubleCompletionSource,
                            Trafic = request.Trafic,
                        };

                        await PrepareSend(truck2);
                        var SendResult2 = await SendTask;
                        if (!SendResult2.IsSuccess)
                        {
                            DictionaryResponseTask.Remove(request.RequestId, out _);
                            return WebResponse.GetFailed(SendResult2.Exception, request.RequestId);
                        }
                    }
                    else
                    {
                        await LogisticRequest(request, EndPointTo);
                    }
                }


                // The delay task is not cancelled when the reply wins and keeps its timer until
                // timeSpan elapses.
                bool isTimeout = !(await Task.WhenAny(responseTask, Task.Delay(timeSpan)) == responseTask);

                if (!isTimeout)
                {
                    // Result does not block here, since WhenAny returned the response task.
                    webResponse = new WebResponse(responseTask.Result);

                }
                // A timeout before the last attempt starts the next one, and the waiter stays
                // registered across attempts.
                if (isTimeout)
                {
                    if (i == Count)
                    {
                        Logger.LogError("Fail send " + ((RequestMarkEnum)request.Type).ToString() + " : all attempts are over");
                        var e = new Exception("Fail send " + ((RequestMarkEnum)request.Type).ToString() + " : all attempts are over");
                        webResponse = WebResponse.GetFailed(e, request.RequestId);
                        break;
                    }
                    continue;
                }

                if (webResponse == null)
                {
                    Exception ex = new Exception("WebResponse is null");
                    Logger.LogError(ex, "SendRequestAssuranceTryAsync Fail: " + ex.Message);
                    webResponse = WebResponse.GetFailed(ex, request.RequestId);
                    break;
                }
                if (webResponse.Data == null)
                {
                    Exception e = new Exception("WebResponse has is null");
                    Logger.LogError(e, "SendRequestAssuranceTryAsync Fail: " + e.Message);
                    webResponse = WebResponse.GetFailed(e, request.RequestId);
                    break;
                }

                if (webResponse.Data.Length == 0)
                {
                    Exception e = new Exception("WebResponse has no data");
                    Logger.LogError(e, "SendRequestAssuranceTryAsync Fail: " + e.Message);
                    webResponse = WebResponse.GetFailed(e, request.RequestId);
                    break;
                }

                break;
            }
            DictionaryResponseTask.Remove(request.RequestId, out _);

            request = null;
            tcs = null;
            // Null when the request went through LogisticRequest.
            if (webPacketBytes != null)
            {
                Array.Clear(webPacketBytes, 0, webPacketBytes.Length);
            }
            return webResponse;
        }



        /// <summary>
        /// Synchronous non secure fast packet send
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<Result> SendRequestAsyncNoResponse(WebRequest request)
        {
            // Sends to Options.CoreEndPointTo without waiting for a reply, choosing single packet
            // or batching by the same rule as the other overloads.
            if (request.DefaultSinglePacketMode)
                return await SendRequestInternalAsyncNoResponse(request, Options.CoreEndPointTo, Options.DefaultSinglePacketMode);
            else
                return await SendRequestInternalAsyncNoResponse(request, Options.CoreEndPointTo, request.SinglePacket);
        }


        public async Task<Result> SendRequestAsyncNoResponse(WebRequest request, IPEndPoint endPoint)
        {
            if (request.DefaultSinglePacketMode)
                return await SendRequestInternalAsyncNoResponse(request, endPoint, Options.DefaultSinglePacketMode);
            else
                return await SendRequestInternalAsyncNoResponse(request, endPoint, request.SinglePacket);
        }
        /// <summary>
        /// Hands the request off and returns Ok; the Ok only means the hand-off happened. A lone
        /// datagram uses ClearAfterFail false, so SendPacket zeroes the bytes after sending. With
        /// no SendStatus, a send failure is only logged by SendPacket, and a truck queued for
        /// pacing is sent later by the pacing loop.
        /// </summary>
        public async Task<Result> SendRequestInternalAsyncNoResponse(WebRequest request, IPEndPoint EndPointTo, bool SinglePacket)
        {
            if (Socket == null)
            {
                Exception ex = new Exception("Socket not available");
                Logger.LogWarning(ex, "SendRequestInternalAsyncNoResponse: Fail: " + ex.Message + " StackTrace:" + ex.StackTrace);
                return Result.Fail(ex);
            }
            if (SinglePacket)
            {
                WebPacket webPacket = new WebPacket
                {
                    Requests = new WebRequest[] { request }
                };

                var webPacketBytes = BinaryConverter.Serialize(webPacket);

                WebTruck truck = new WebTruck
                {
                    webPacketBytes = webPacketBytes,
                    EndPointTo = EndPointTo,
                    ClearAfterFail = false,
                    Mark = (RequestMarkEnum)request.Type,
                    Trafic = request.Trafic,
                };
                await PrepareSend(truck);
            }
            else
            {
                await LogisticRequest(request, EndPointTo);
            }
           
            return Result.Ok();
        }

        /// <summary>
        /// Direct send through a caller-supplied SocketAsyncEventArgs, always as one datagram and
        /// bypassing PrepareSend and the pacing queue. _sendLock serializes these sends, and the
        /// spin inside the lock spaces consecutive ones by at least defaultDesiredTicks. The
        /// statistic is recorded only after SendAsync completes, and the serialized bytes are
        /// zeroed in every case.
        /// </summary>
        public async Task<Result> SendRequestInternalAsyncNoResponse(WebRequest request, SocketAsyncEventArgs clientArgs, SocketFlags socketFlags)
        {
            if (Socket == null)
            {
                Exception ex = new Exception("Socket not available");
                Logger.LogWarning(ex, "SendRequestInternalAsyncNoResponse: Fail: " + ex.Message + " StackTrace:" + ex.StackTrace);
                return Result.Fail(ex);
            }
            WebPacket webPacket = new WebPacket
            {
                Requests = new WebRequest[] { request }
            };

            var webPacketBytes = BinaryConverter.Serialize(webPacket);

            await _sendLock.WaitAsync();
            try
            {
                DefaultBusyWait();

                await SendAsync(clientArgs, webPacketBytes, socketFlags);
                StatSendedRequest((RequestMarkEnum)request.Type, webPacketBytes.Length);
            }
            catch (Exception ex)
            {
                return Result.Fail(ex);
            }
            finally
            {
                _sendLock.Release();
                
                Array.Clear(webPacketBytes, 0, webPacketBytes.Length);
                webPacketBytes = null;
            }
            return Result.Ok();
        }

        /// <summary>
        /// Builds a request with a given id; GetResponseAndSend uses it so a reply carries the
        /// caller's RequestId.
        /// </summary>
        protected WebRequest GenerateRequest(byte[] requestData, ushort requestType, Guid requestGuid)
        {
            WebRequest request = new WebRequest
            {
                Data = requestData,
                Type = requestType,
                RequestId = requestGuid
            };
            return request;
        }
        /// <summary>
        /// Uses a fresh Guid per request, the key under which its reply is awaited.
        /// </summary>
        protected WebRequest GenerateRequest(byte[] requestData, ushort requestType)
        {
            WebRequest request = new WebRequest
            {
                Data = requestData,
                Type = requestType,
                RequestId = Guid.NewGuid()
            };
            return request;
        }

        
        /// <summary>
        /// One attempt, waiting Options.StandartReceiveTimeout.
        /// </summary>
        public async Task<WebResponse> SendRequestAsync(WebRequest request)
        {
            if (request.DefaultSinglePacketMode)
                return await SendRequestInternalAsync(request, Options.CoreEndPointTo, Options.DefaultSinglePacketMode);
            else
                return await SendRequestInternalAsync(request, Options.CoreEndPointTo, request.SinglePacket);
        }
        public async Task<WebResponse> SendRequestAsync(WebRequest request, IPEndPoint EndPointTo)
        {
            if (request.DefaultSinglePacketMode)
                return await SendRequestInternalAsync(request, EndPointTo, Options.DefaultSinglePacketMode);
            else
                return await SendRequestInternalAsync(request, EndPointTo, request.SinglePacket);
        }

        /// <summary>
        /// Single attempt. It registers the waiter, sends (a lone datagram whose send outcome is
        /// awaited, or through LogisticRequest), waits Options.StandartReceiveTimeout and removes
        /// the waiter before checking the result. ClearAfterFail false routes to SendPacket, which
        /// zeroes the bytes after sending; that is enough here because there is no retry.
        /// </summary>
        public async Task<WebResponse> SendRequestInternalAsync(WebRequest request, IPEndPoint EndPointTo, bool SinglePacket)
        {
            if (Socket == null)
            {
                Exception ex = new Exception("Socket not available");
                Logger.LogWarning(ex, "SendRequestInternalAsync Fail: " + ex.Message + " StackTrace:" + ex.StackTrace);
                return WebResponse.GetFailed(ex, request.RequestId);
            }
            TaskCompletionSource<byte[]> tcs = new TaskCompletionSource<byte[]>();
            Task<byte[]> responseTask = tcs.Task;
            DictionaryResponseTask.TryAdd(request.RequestId, tcs);
            

            if (SinglePacket)
            {

                TaskCompletionSource<Result> sendCompletionSource = new TaskCompletionSource<Result>();
                var SendTask = sendCompletionSource.Task;
                WebPacket webPacket = new WebPacket
                {
                    Requests = new WebRequest[] { request }
                };

                var webPacketBytes = BinaryConverter.Serialize(webPacket);

                WebTruck truck = new WebTruck
                {
                    webPacketBytes = webPacketBytes,
                    EndPointTo = EndPointTo,
                    ClearAfterFail = false,
                    Mark = (RequestMarkEnum)request.Type,
                    SendStatus = sendCompletionSource,
                    Trafic = request.Trafic,
                };

                await PrepareSend(truck);
                var SendResult = await SendTask;
                if (!SendResult.IsSuccess)
                {
                    DictionaryResponseTask.Remove(request.RequestId, out _);
                    return WebResponse.GetFailed(SendResult.Exception, request.RequestId);
                }
            }
            else
            {
                await LogisticRequest(request, EndPointTo);
            }


            bool isTimeout = !(await Task.WhenAny(responseTask, Task.Delay(Options.StandartReceiveTimeout)) == responseTask);

            WebResponse webResponse = null;
            if (!isTimeout)
            {
                webResponse = new WebResponse(responseTask.Result);

            }


            // Removed before the checks, so every exit below leaves no waiter behind; a reply
            // arriving later is dropped by ManageResponseRequest.
            DictionaryResponseTask.Remove(request.RequestId, out _);

            if (isTimeout)
            {
                return WebResponse.GetFailed(new System.Exception(
                    $"Timeout: {Options.StandartReceiveTimeout.TotalMilliseconds} ms."), request.RequestId);
            }

            if (webResponse == null)
            {
                Exception ex = new Exception("WebResponse is null");
                Logger.LogError(ex, "SendRequestInternalAsync Fail: " + ex.Message);
                return WebResponse.GetFailed(ex, request.RequestId);
            }
            if (webResponse.Data == null)
            {
                Exception e = new Exception("WebResponse has no data");
                Logger.LogError(e, "SendRequestInternalAsync Fail: " + e.Message );
                return WebResponse.GetFailed(e, request.RequestId);
            }

            if (webResponse.Data.Length == 0)
            {
                Exception e = new Exception("WebResponse has no data");
                Logger.LogError(e, "SendRequestInternalAsync Fail: " + e.Message);
                return WebResponse.GetFailed(e, request.RequestId);
            }

            return webResponse;
        }
        /// <summary>
        /// Same as the overload above, with a caller-chosen timeout.
        /// </summary>
        public async Task<WebResponse> SendRequestInternalAsync(WebRequest request, IPEndPoint EndPointTo, TimeSpan timeSpan, bool SinglePacket)
        {
            if (Socket == null)
            {
                Exception ex = new Exception("Socket not available");
                Logger.LogWarning(ex, "SendRequestInternalAsync Fail: " + ex.Message + " StackTrace:" + ex.StackTrace);

                return WebResponse.GetFailed(ex, request.RequestId);
            }
                

            TaskCompletionSource<byte[]> tcs = new TaskCompletionSource<byte[]>();
            Task<byte[]> responseTask = tcs.Task;
            DictionaryResponseTask.TryAdd(request.RequestId, tcs);
            

            if (SinglePacket)
            {
                TaskCompletionSource<Result> sendCompletionSource = new TaskCompletionSource<Result>();
                var SendTask = sendCompletionSource.Task;

                WebPacket webPacket = new WebPacket
                {
                    Requests = new WebRequest[] { request }
                };

                var webPacketBytes = BinaryConverter.Serialize(webPacket);

                WebTruck truck = new WebTruck
                {
                    webPacketBytes = webPacketBytes,
                    EndPointTo = EndPointTo,
                    ClearAfterFail = false,
                    Mark = (RequestMarkEnum)request.Type,
                    SendStatus = sendCompletionSource,
                    Trafic = request.Trafic,
                };

                await PrepareSend(truck);
                var SendResult = await SendTask;
                if (!SendResult.IsSuccess)
                {
                    DictionaryResponseTask.Remove(request.RequestId, out _);
                    return WebResponse.GetFailed(SendResult.Exception, request.RequestId);
                }
            }
            else
            {
                await LogisticRequest(request, EndPointTo);
            }


            bool isTimeout = !(await Task.WhenAny(responseTask, Task.Delay(timeSpan)) == responseTask);

            WebResponse webResponse = null;
            if (!isTimeout)
            {
                webResponse = new WebResponse(responseTask.Result);

            }


            DictionaryResponseTask.Remove(request.RequestId, out _);

            if (isTimeout)
            {
                return WebResponse.GetFailed(new System.Exception(
                    $"Timeout: {timeSpan.TotalMilliseconds} ms."), request.RequestId);
            }

            if (webResponse == null)
            {
                Exception ex = new Exception("WebResponse is null");
                Logger.LogError(ex, "SendRequestInternalAsync Fail: " + ex.Message);
                return WebResponse.GetFailed(ex, request.RequestId);
            }
            if (webResponse.Data == null)
            {
                Exception e = new Exception("WebResponse has no data");
                Logger.LogError(e, "SendRequestInternalAsync Fail: " + e.Message);
                return WebResponse.GetFailed(e, request.RequestId);
            }

            if (webResponse.Data.Length == 0)
            {
                Exception e = new Exception("WebResponse has no data");
                Logger.LogError(e, "SendRequestInternalAsync Fail: " + e.Message);
                return WebResponse.GetFailed(e, request.RequestId);
            }

            return webResponse;
        }

        /// <summary>
        /// Decides between a lone datagram and batching. When the Data length plus 5 + 23 bytes of
        /// overhead reaches CurrentMTU - 1, the request is serialized and sent alone; otherwise it
        /// is added to the PacketLogister for its destination. For example, at MTU 576, 547 bytes
        /// of data give 575 and go alone, while 546 give 574 and are batched. Requests with null
        /// Data are always batched, and errors are only logged.
        /// </summary>
        public async Task LogisticRequest(WebRequest request, IPEndPoint EndPointTo)
        {
            try
            {
                if (request.Data != null && request.Data.Length + MinPacketSize + MinRequestSize >= CurrentMTU - 1)
                {

                    WebPacket webPacket = new WebPacket
                    {
                        Requests = new WebRequest[] { request }
                    };

                    var webPacketBytes = BinaryConverter.Serialize(webPacket);

                    WebTruck truck = new WebTruck
                    {
                        webPacketBytes = webPacketBytes,
                        EndPointTo = EndPointTo,
                        ClearAfterFail = false,
                        Mark = (RequestMarkEnum)request.Type,
                        Trafic = request.Trafic,
                    };
                    await PrepareSend(truck);
                    return;
                }
                if (!LogisterDictionary.TryGetValue(EndPointTo, out var nLogister))
                {
                    // Built with the MTU current at this moment and the same overhead constants.
                    nLogister = new PacketLogister(this, EndPointTo, CurrentMTU, MinPacketSize, MinRequestSize);
                    LogisterDictionary.TryAdd(EndPointTo, nLogister);
                }
                nLogister.AddRequest(request);
            }
            catch (Exception e)
            {
                Logger.LogError("LogisticRequest Fail: " + e.Message + " StackTrace:" + e.StackTrace);
            }
        }

        /// <summary>
        /// Sends one datagram, records it in the statistics and completes SendStatus if present.
        /// The finally block zeroes and drops the bytes whatever the outcome, so a truck sent here
        /// cannot be sent again.
        /// </summary>
        public async Task SendPacket(WebTruck truck)
        {
            try
            {
                await Socket.SendToAsync(truck.webPacketBytes, truck.EndPointTo);
                StatSendedRequest(truck.Mark, truck.webPacketBytes.Length);
                if (truck.SendStatus != null)
                {
                    truck.SendStatus.SetResult(Result.Ok());
                }
                return;
            }
            catch (Exception e)
            {

                Logger.LogError("SendPacket Fail: " + e.Message + " StackTrace:" + e.StackTrace);

                if (truck.SendStatus != null)
                {
                    truck.SendStatus.SetResult(Result.Fail(e));
                }

                return;
            }
            finally
            {
                Array.Clear(truck.webPacketBytes, 0, truck.webPacketBytes.Length);
                truck.webPacketBytes = null;
            }
        }
        /// <summary>
        /// Variant for trucks that may be resent. The bytes survive a successful send and are
        /// zeroed only on failure, leaving the caller to clear them, as
        /// SendRequestAssuranceTryAsync does at its end.
        /// </summary>
        public async Task SendPacketF(WebTruck truck)
        {
            try
            {
                await Socket.SendToAsync(truck.webPacketBytes, truck.EndPointTo);
                StatSendedRequest(truck.Mark, truck.webPacketBytes.Length);
                if (truck.SendStatus != null)
                {
                    truck.SendStatus.SetResult(Result.Ok());
                }
              
                return;
            }
            catch (Exception e)
            {

                Logger.LogError("SendPacketF Fail: " + e.Message + " StackTrace:" + e.StackTrace);
                
                Array.Clear(truck.webPacketBytes, 0, truck.webPacketBytes.Length);
                truck.webPacketBytes = null;

                if (truck.SendStatus != null)
                {
                    truck.SendStatus.SetResult(Result.Fail(e));
                }
                return;
            }
        }


        /// <summary>
        /// Pacing loop, started only when traffic control is on. It takes queued trucks strictly in
        /// key order from 0, sends each and then spins for the time the packet needs at
        /// TraficLimitVariants[Shakal]. When the next key is not there yet, because its sender
        /// reserved the number but has not added the truck, the loop waits rather than skipping
        /// ahead. Idle passes spin DefaultBusyWait, or sleep 1 ms when Shakal is 0.
        /// </summary>
        private async Task RefrainTraficSend()
        {

            uint current = 0;

            WebTruck nTruck;
            while (RefrainServer)
            {
                try
                {
                    // A truck leaves the map and the counter moves on as it is taken, so a sent
                    // or failing truck is neither kept nor taken again.
                    if (TraficDictionary.TryRemove(current, out nTruck))
                    {
                        current++;
                        // The length is taken before the send because SendPacket drops the array
                        // afterwards.
                        int lenght = nTruck.webPacketBytes.Length;
                        // Clearing Trafic makes PrepareSend send the truck directly instead of
                        // putting it back in the queue.
                        nTruck.Trafic = false;
                        await PrepareSend(nTruck);
                        await TraficBusyWait(lenght, TraficLimitVariants[Shakal]);
                        continue;
                    }

                    if (Shakal == 0)
                    {
                        await Task.Delay(1);
                        continue;
                    }

                    DefaultBusyWait();
                }
                catch (Exception e)
                {
                    Logger.LogError("RefrainTraficSend fail: " + e.Message + " StackTrace:" + e.StackTrace);
                }
            }
        }


        /// <summary>
        /// Drains SendDictionary in key order through the numbered send overloads, which remove
        /// each entry in their finally block. A key not yet present is polled again after a
        /// DefaultBusyWait.
        /// </summary>
        private async Task RefrainSend()
        {

            uint current = 0;

            WebTruck nTruck;
            while (RefrainServer)
            {
                try
                {
                    if (SendDictionary.TryGetValue(current, out nTruck))
                    {
                        if (!nTruck.ClearAfterFail)
                            await SendPacket(current, nTruck);
                        else
                            await SendPacketF(current, nTruck);

                        current++;
                    }
                    DefaultBusyWait();
                }
                catch (Exception e)
                {
                    SendDictionary.Remove(current, out var _);
                    Logger.LogError("RefrainSend fail: " + e.Message + " StackTrace:" + e.StackTrace);
                }
            }
        }

        private ulong SendCounter { get; set; }
        private ulong TraficSendCounter { get; set; }
        /// <summary>
        /// Routes a truck. With truck.Trafic and Options.TraficControl both set, it is queued under
        /// the next TraficSendCounter value and the method returns before it is sent, so callers
        /// needing the outcome await truck.SendStatus. Otherwise ClearAfterFail picks SendPacketF,
        /// which keeps the bytes after success, or SendPacket, which always clears them.
        /// </summary>
        public async Task PrepareSend(WebTruck truck)
        {
            try
            {

                if (truck.Trafic && Options.TraficControl)
                {
                    ulong current;
                    lock (TraficSendCounterLock)
                    {
                        current = TraficSendCounter;
                        TraficSendCounter++;
                    }

                    // The key comes from the locked counter, so this TryAdd does not meet an
                    // existing key.
                    TraficDictionary.TryAdd(current, truck);
                    return;
                }
                if (!truck.ClearAfterFail)
                    await SendPacket(truck);
                else
                    await SendPacketF(truck);
            }
            catch (Exception e)
            {
                Logger.LogError("PrepareSend Fail: " + e.Message + " StackTrace:" + e.StackTrace);
            }
        }


        /// <summary>
        /// Numbered-queue variant of SendPacketF. A null payload counts as a failure, the truck is
        /// disposed only on failure, and the entry packetN leaves SendDictionary in every case.
        /// </summary>
        public async Task SendPacketF(uint packetN, WebTruck truck)
        {
            try
            {
                if (truck.webPacketBytes == null)
                    throw new Exception("webPacketBytes == null");
                var lenght = truck.webPacketBytes.Length;
                await Socket.SendToAsync(truck.webPacketBytes, truck.EndPointTo);
                StatSendedRequest(truck.Mark, lenght);
                if (truck.SendStatus != null)
                {
                    truck.SendStatus.SetResult(Result.Ok());
                }
                return;
            }
            catch (Exception e)
            {
                Logger.LogError("SendPacketF Fail: " + e.Message + " StackTrace:" + e.StackTrace);


                if (truck.SendStatus != null)
                {
                    truck.SendStatus.SetResult(Result.Fail(e));
                }

                truck.Dispose();

                return;
            }
            finally
            {
                SendDictionary.Remove(packetN, out var _);
            }
        }

        /// <summary>
        /// Numbered-queue variant of SendPacket. The truck is disposed and the entry packetN
        /// removed from SendDictionary whatever the outcome.
        /// </summary>
        public async Task SendPacket(uint packetN, WebTruck truck)
        {
            try
            {
                if (truck.webPacketBytes == null)
                    throw new Exception("webPacketBytes == null");
                var lenght = truck.webPacketBytes.Length;

                await Socket.SendToAsync(truck.webPacketBytes, truck.EndPointTo);

                StatSendedRequest(truck.Mark, lenght);
                if (truck.SendStatus != null)
                {
                    truck.SendStatus.SetResult(Result.Ok());
                }
                return;
            }
            catch (Exception e)
            {

                Logger.LogError("SendPacket Fail: " + e.Message + " StackTrace:" + e.StackTrace);


                if (truck.SendStatus != null)
                {
                    truck.SendStatus.SetResult(Result.Fail(e));
                }

                return;
            }
            finally
            {
                truck.Dispose();
                SendDictionary.Remove(packetN, out var _);
            }
        }
        #endregion

        #region CheckResponse

        /// <summary>
        /// Turns a response into an OkResponse or an exception. A transport failure is rethrown as
        /// is, and a non-blank remote ErrorString becomes an exception prefixed with "|OS|",
        /// matching PingAsync and SpeedTestAsync.
        /// </summary>
        public OkResponse CheckOkResponse(WebResponse WebResponse)
        {
            if (WebResponse.Exception != null)
            {
                throw WebResponse.Exception;
            }
            var OkResponse = BinaryConverter.Deserialize<OkResponse>(WebResponse.Data);
            if (!string.IsNullOrWhiteSpace(OkResponse.ErrorString))
            {
                throw new Exception("|OS|" + OkResponse.ErrorString);
            }
            return OkResponse;
        }




        #endregion
        /// <summary>
        /// Dispose()
        /// </summary>
        public virtual void Dispose()
        {
            // Clears both loop flags first, so the ping, receive and pacing loops stop at their
            // next check; closing the socket then makes a pending receive fail into that check.
            // Pending waiters are dropped without being completed. Several fields are set to null
            // and IsStarted stays true, so the instance cannot be reused after this.
            InWork = false;
            RefrainServer = false;


            Socket?.Close();
            Socket?.Dispose();
            Socket = null;

            DictionaryResponseTask.Clear();
            DictionaryResponseTask = null;

            // Logisters and queued trucks are disposed before their maps are dropped.
            foreach (var nLogister in LogisterDictionary.Values)
            {
                nLogister.Dispose();
            }
            LogisterDictionary.Clear();
            LogisterDictionary = null;

            foreach (var nTruck in SendDictionary.Values)
            {
                nTruck.Dispose();
            }
            SendDictionary.Clear();
            SendDictionary = null;

            StopStatistician();
        }

        #endregion





    }
}
