/*
 * Long-polls a hub for messages, runs a caller-supplied handler for each one and posts the result
 * back to the hub. A listener task repeatedly fetches a batch from WAIT_FOR_MESSAGES and puts the
 * messages on a concurrent queue, then signals an auto-reset event. A processing task wakes on
 * that signal and drains the queue. It starts each message's handler on a scheduler capped at
 * ProcessingThreadCount. The handler's result goes to SEND_RESPONSE with a success flag.
 * StartListening must be called after ProcessIncommingMessage is set.
 */
using LanvaTro.Common.CommHub.Client.Models;
using LanvaTro.Common.Web;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LanvaTro.Common.CommHub.Client
{
    public class CommHubServer : CommHubClient, ICommHubServer

    {
        private CancellationTokenSource _listenerTokenSource;
        private Task _listenLoop;
        /// <summary>
        /// Set by the listener when the queue holds messages; because it is an auto-reset event,
        /// several Sets made before the processor waits collapse into one wake-up.
        /// </summary>
        private AutoResetEvent _newMessages = new AutoResetEvent(false);
        private ConcurrentQueue<IMessage> _messages = new ConcurrentQueue<IMessage>();
        private TaskFactory _lowPriorityTaskFactory;
        private Task _processingLoop;
        private ConcurrentExclusiveSchedulerPair _scheduler;

        public CommHubServer(ICommHubConfiguration options, ILoggerFactory loggerFactory) : base(options, loggerFactory)
        {
            // The concurrent half of this pair limits how many message handlers run at the same
            // time to ProcessingThreadCount.
            _scheduler = new ConcurrentExclusiveSchedulerPair(TaskScheduler.Default, options.ProcessingThreadCount);
            _lowPriorityTaskFactory = new TaskFactory(_scheduler.ConcurrentScheduler);
        }

        public bool IsListening { get; private set; }
        public Func<IMessage, Task<string>> ProcessIncommingMessage { get; set; }

        public virtual ICommHubServer StartListening()
        {
            if (ProcessIncommingMessage == null)
            {
                throw new Exception("You must first set ProcessIncommingMessage in order to listen for messages");
            }

            if (IsListening)
            {
                StopListening();
            }

            // Each run gets a fresh token, and the previous run's token is cancelled so an older
            // loop stops at its next check.
            _listenerTokenSource?.Cancel();
            _listenerTokenSource = new CancellationTokenSource();
            var cToken = _listenerTokenSource.Token;

            _listenLoop = Task.Run(async () =>
            {
                _logger?.LogInformation("Beginning to listen for messages from Hub");
                do
                {
                    try
                    {
                        using (var client = await GetClient(cToken))
                        {
                            // Waits until the hub returns a batch or the token is cancelled; a
                            // non-success status throws and goes to the logging and retry path.
                            var response = await client.GetAsync($"{_config.ApiBase.TrimEnd('/')}/{ControllerEndpoint.WAIT_FOR_MESSAGES}", cToken).ConfigureAwait(false);
                            response.EnsureSuccessStatusCode();

                            List<Message> messages = await response.DeserializeContent<List<Message>>(null).ConfigureAwait(false);
                            if (!messages.Any())
                            {
                                // In a do-while, continue jumps to the cancellation check; the
                                // finally block still runs.
                                continue;
                            }
                            _logger?.LogInformation($"Messages Received, Count: {messages.Count}, Adding to queue.");

                            messages.ForEach(x =>
                            {
                                _messages.Enqueue(x);
                            });
                        }
                    }
                    catch(TaskCanceledException)
                    {                      
                    }
                    catch (Exception e)
                    {
                        _logger?.LogError("Failed to listen for messages " + e.Message);
                        // Pauses for ten seconds before polling again; cancellation does not cut
                        // this pause short.
                        Thread.Sleep(10000);
                    }
                    finally
                    {
                        // Signals only when there is work; the processor then empties the whole
                        // queue in one pass.
                        if (_messages.Any())
                        {
                            _newMessages.Set();
                        }
                    }
                }
                while (!cToken.IsCancellationRequested);
                _logger?.LogInformation("Stopped listening for messages from the hub");
            }, cToken);

            IsListening = true;

            // The processing loop is started once per instance and is not stopped by
            // StopListening.
            if (_processingLoop == null)
            {
                StartProcessing();
            }

            return this;
        }

        public virtual ICommHubServer StopListening()
        {
            // Only the listener is cancelled; messages already queued are still processed.
            _listenerTokenSource?.Cancel();
            _listenLoop = null;

            IsListening = false;
            return this;
        }

        private async Task SendResponse(string MessageId, bool IsSuccess, string message, CancellationToken token = default(CancellationToken))
        {
            using (var client = await GetClient(token))
            {
                // MessageId and IsSuccess go in the query string, and the reply text goes in the
                // JSON body.
                var response = await client.PostAsync($"{_config.ApiBase.TrimEnd('/')}/{ControllerEndpoint.SEND_RESPONSE}?MessageId={MessageId}&IsSuccess={IsSuccess}", MakeJsonContent(message), token).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
            }
        }
        private void StartProcessing()
        {
            if (_processingLoop != null)
                return;

            _processingLoop = Task.Run(() =>
            {
                _logger?.LogInformation("Message Processing loop started.");
                // Runs for the life of the object; no token ends this loop.
                while (true)
                {
                    _newMessages.WaitOne();
                    while (_messages.TryDequeue(out var msg))
                    {

                        // The task started here is not awaited, so the loop keeps dequeuing while
                        // the scheduler limits how many handlers run at once.
                        _lowPriorityTaskFactory.StartNew(async () =>
                        {
                    // process the items in the queue
                    try
                            {
                                string reply;
                                try
                                {
                                    // If the handler has been cleared to null, the reply is an
                                    // empty string.
                                    reply = await (ProcessIncommingMessage?.Invoke(msg) ?? Task.FromResult(String.Empty));
                                }
                                catch (Exception e)
                                {
                                    // A handler exception is reported to the hub as a failed
                                    // response carrying the exception message.
                                    await SendResponse(msg.Id, false, e.Message);
                                    return;
                                }

                                await SendResponse(msg.Id, true, reply);
                            }
                            catch (Exception e)
                            {
                                // A failure to deliver the response is only logged; the message is
                                // not retried.
                                _logger?.LogError(e, "Failed to response to message " + msg.Id);
                            }
                        });
                    }
                }
            });
        }
    }
}
