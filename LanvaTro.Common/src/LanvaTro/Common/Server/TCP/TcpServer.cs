/*
 * Accepts TCP connections and hands each socket to a new THandler instance. StartServer creates
 * the listener and a cancellation source, then runs ListenForClients on a dedicated thread. That
 * loop posts one asynchronous accept at a time and waits on an auto-reset event until the accept
 * callback signals it. AcceptSocket signals the event before running the handler, so the next
 * accept is posted while the handler is still working on the callback thread, and each handler is
 * watched by a 60-second timeout. StopServer cancels the shared token, stops the listener, joins
 * the thread and clears the token source, which StartServer checks before starting.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace LanvaTro.Common.Server.TCP
{
    public class TcpServer<THandler> where THandler: ITcpWork, new()
    {
        protected readonly ILogger _logger;

        private TcpListener _tcpListener;
        private Thread _listenThread;
        private readonly int _port;
        private readonly IPAddress _ip;

        

        /// <summary>
        /// Set by AcceptSocket once an accept finishes or fails, which releases the listen loop to
        /// post the next BeginAcceptSocket.
        /// </summary>
        private readonly AutoResetEvent _tcpClientConnected = new AutoResetEvent(false);
        private bool _stopping;
        /// <summary>
        /// Non-null from SetupListener until StopServer finishes, and used as the running flag by
        /// both StartServer and StopServer.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        private readonly object _lock = new object();
        private DateTime _lastReceivedMessage = DateTime.Now;
        /// <summary>
        /// Held by the listen thread for its whole loop; StopServer takes it before clearing
        /// _tokenSource.
        /// </summary>
        private readonly object _listenLock = new object();

        /// <summary>
        /// Updated at start and each time an accept completes, so it reflects the last connection,
        /// not the last data read.
        /// </summary>
        public DateTime LastReceivedMessage
        {
            get => _lastReceivedMessage;
            private set
            {
                lock (_lock)
                {
                    _lastReceivedMessage = value;
                }
            }
        }


        #region Constructors

        public TcpServer(int pPort, ILogger logger = null) : this(IPAddress.Any, pPort, logger)
        {
        }

        public TcpServer(IPAddress pIpAddress, int pPort, ILogger logger = null)
        {
            _port = pPort;
            _ip = pIpAddress;
            _logger = logger ?? NullLogger.Instance;
        }

        #endregion Constructors


        #region Methods

        private void SetupListener()
        {
            if (_tcpListener != null)
            {
                _tcpListener.Stop();
                _tcpListener = null;
            }

            _tokenSource = new CancellationTokenSource();
            _tcpListener = new TcpListener(_ip, _port);
            _logger.LogInformation($"OS: {Environment.OSVersion.Platform}, Version: {Environment.OSVersion.Version}");

            try
            {
                // NAT traversal is set only when the OS major version is at least 6. Any failure
                // is logged and the listener is still used.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    _logger.LogInformation("TCP OPTION: AllowNatTransversal = true");
                    _tcpListener.AllowNatTraversal(true);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to set one or more TCP Options");
            }
        }

        private void ListenForClients()
        {
            lock (_listenLock)
            {
                try
                {
                    // Clears any signal left from a previous run, so the first wait really waits
                    // for a new accept.
                    _tcpClientConnected.Reset();
                    _tcpListener.Start();

                    while (true)
                    {
                        try
                        {
                            _tokenSource.Token.ThrowIfCancellationRequested();
                            _logger.LogInformation("Beginning listening for connections on port " + _port);
                            _tcpListener.BeginAcceptSocket(AcceptSocket, _tcpListener);
                            // Polls every 500 ms, so a cancellation is noticed within about half a
                            // second even when no client connects.
                            while (_tcpClientConnected.WaitOne(500) == false)
                                _tokenSource.Token.ThrowIfCancellationRequested();

                            LastReceivedMessage = DateTime.Now;
                        }
                        catch (OperationCanceledException)
                        {
                            _logger.LogInformation("Stopped listening");
                            break;
                        }
                        catch (ThreadAbortException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // Other errors are logged and the loop posts a new accept, so one
                            // failed accept does not end listening.
                            _logger.LogError(ex, "Caught Exception while listening for connections.");
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    // Reached when Reset or Start throws, for example when the port cannot be
                    // bound.
                    if(_stopping == false)
                        _logger.LogError(ex, "Failed to listen for connections.");
                    return;
                }
                finally
                {
                    _tcpListener?.Stop();
                }
            }
        }

        private void AcceptSocket(IAsyncResult pAr)
        {
            Socket client;

            // Returns without handling when the server was stopped or the source was already
            // cleared; the listen loop then exits through its own cancellation check.
            if (_tokenSource?.IsCancellationRequested ?? true)
                return;

            try
            {
                _logger.LogInformation("Connection requested, Instantiating [" + typeof(THandler) + "] to handle the request");
                var listener = (TcpListener)pAr.AsyncState;

                client = listener.EndAcceptSocket(pAr);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to accept connection for socket");
                return;
            }
            finally
            {
                // Signalled whether EndAcceptSocket succeeds or throws, so a failed accept does
                // not stall the listen loop.
                _tcpClientConnected.Set();
            }

            if (client == null)
            {
                _logger.LogError("Client socket was null");
                return;
            }

            ThreadPool.GetMaxThreads(out var workerThreadsMax, out var completionPortThreadsMax);
            ThreadPool.GetAvailableThreads(out var workerThreadsAvailable, out var completionPortThreadsAvailable);

            _logger.LogInformation($"Current system thread info; WorkerThreads: {workerThreadsAvailable}/{workerThreadsMax}, CompletionPortThreads: {completionPortThreadsAvailable}/{completionPortThreadsMax}");

            try
            {
                _logger.LogInformation("Creating " + typeof(THandler));
                // A new handler is created for each connection; Execute then runs synchronously on
                // this callback thread.
                var handler = new THandler();
                using var handlerDone = new ManualResetEvent(false);
                using var timeoutSource = new CancellationTokenSource();
                var sw = new Stopwatch();

                sw.Start();
                // Watchdog that checks once a second, so it fires between 60 and about 61 seconds
                // after the stopwatch starts. When it fires, it cancels the token passed to
                // Execute and closes the socket under the handler. If the server token is
                // cancelled first, the watchdog ends quietly through the empty catch.
                Task.Run(() =>
                {
                    try
                    {
                        while (handlerDone.WaitOne(1000) == false)
                        {
                            if (sw.ElapsedMilliseconds >= 60000)
                            {
                                timeoutSource.Cancel();
                                client.Shutdown(SocketShutdown.Both);
                                client.Close();
                                break;
                            }
                            _tokenSource.Token.ThrowIfCancellationRequested();

                        }
                    }
                    catch (Exception)
                    { }
                    finally
                    {
                        sw.Stop();
                    }
                }, timeoutSource.Token);

                try
                {
                    handler.Execute(client, timeoutSource.Token);
                }
                finally
                {
                    if (timeoutSource.IsCancellationRequested)
                    {
                        _logger.LogError("Processing took longer than 60 seconds, cleaning up");
                    }
                    // Releases the watchdog's wait so it ends once the handler returns, whether
                    // the handler finished or threw.
                    handlerDone.Set();
                }
                _logger.LogInformation($"{handler.GetType()} has completed processing in {sw.Elapsed}");
            }
            catch (System.Reflection.TargetInvocationException tex)
            {
                // Constructor exceptions from new THandler() can arrive wrapped this way, so the
                // inner exception is logged as the real cause.
                _logger.LogError(tex.InnerException, "TargetInvocationException caught");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to process data for the socket connection");
            }
            finally
            {
                // The final close is attempted even if the watchdog already closed the socket;
                // errors from that repeated close are ignored.
                try
                {
                    client.Shutdown(SocketShutdown.Both);
                    client.Close();
                }
                catch (Exception)
                { }
            }
        }

        public void StartServer()
        {
            // A non-null token source means a start without a matching stop, so the call is
            // refused and only logged.
            if (_tokenSource != null)
            {
                _logger.LogError("Service is running, please stop before starting");
                return;
            }

            _stopping = false;
            SetupListener();
            _listenThread = new Thread(ListenForClients);
            _listenThread.Start();
            LastReceivedMessage = DateTime.Now;
            _logger.LogInformation("Started TcpListener on: " + _ip?.ToString() + ":" + _port);
        }

        public void StopServer()
        {
            if (_tokenSource == null)
            {
                _logger.LogError("Listener is not running");
                return;
            }

            _stopping = true;
            _tokenSource.Cancel();
            // Stopping the listener completes any pending accept, whose callback sees the
            // cancelled token and returns.
            if (_tcpListener != null)
                _tcpListener.Stop();

            if (_listenThread != null)
            {
                _listenThread.Join();
                _listenThread = null;
            }

            lock(_listenLock)
            {
                _tokenSource = null;
            }

            _logger.LogInformation("Stopped TcpListener on: " + _ip?.ToString() + ":" + _port);
        }

        public void RestartServer()
        {
            StopServer();
            _logger.LogInformation($"TcpListener on [{_ip}:{_port}] is now stopped, waiting for resources to clear.");
            // A fixed 10-second pause before rebinding the same endpoint.
            Thread.Sleep(10000);

            StartServer();
            _logger.LogInformation("Successfully Restarted TcpListener on: " + _ip?.ToString() + ":" + _port);
        }

        public void PauseServer()
        {
            StopServer();
        }

        public void ResumeServer()
        {
            StartServer();
        }
        #endregion Methods
    }
}
