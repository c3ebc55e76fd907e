/*
 * Chains brokered calls. Each AndThen method runs its next step through the broker's TryExecute or
 * TryBackgroundExecute, and that step first awaits the previous response task and passes the
 * result in. An exception from either the awaited task or the next step is handled by the broker's
 * own error handling. The DisplayErrorToUser extensions await a response task and show its error,
 * if any, so a chain can end with the failure shown to the user.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LanvaTro.Common.ErrorHandling
{
    public static class ExecutionBrokerExtensions
    {
        /// <summary>
        /// The previous response is passed on whether it succeeded or not, so nextTask must check
        /// IsError itself; the chain does not stop at an earlier error.
        /// </summary>
        public static async Task<CommBrokerResponse<TOut>> AndThenBackgroundExecute<TIn, TOut>(this Task<CommBrokerResponse<TIn>> inRespTask, IExecutionBroker broker, Func<CommBrokerResponse<TIn>, Task<TOut>> nextTask, CancellationToken cToken = default)
        {
            // With ExecutionBroker, a token that is already cancelled returns a cancelled response
            // before the lambda runs, so inRespTask is not awaited here.
            return await broker.TryBackgroundExecute(async () =>
            {
                var iresp = await inRespTask;
                return await nextTask(iresp);
            }, cToken: cToken);
        }

        public static async Task<CommBrokerResponse> AndThenBackgroundExecute<TIn>(this Task<CommBrokerResponse<TIn>> inRespTask, IExecutionBroker broker, Func<CommBrokerResponse<TIn>, Task> nextTask, CancellationToken cToken = default)
        {
            return await broker.TryBackgroundExecute(async () =>
            {
                var iresp = await inRespTask;
                await nextTask(iresp);
            }, cToken: cToken);
        }
        public static async Task<CommBrokerResponse<TOut>> AndThenBackgroundExecute<TOut>(this Task<CommBrokerResponse> inRespTask, IExecutionBroker broker, Func<CommBrokerResponse, Task<TOut>> nextTask, CancellationToken cToken = default)
        {
            return await broker.TryBackgroundExecute(async () =>
            {
                var iresp = await inRespTask;
                return await nextTask(iresp);
            }, cToken: cToken);
        }
        public static async Task<CommBrokerResponse> AndThenBackgroundExecute(this Task<CommBrokerResponse> inRespTask, IExecutionBroker broker, Func<CommBrokerResponse, Task> nextTask, CancellationToken cToken = default)
        {
            return await broker.TryBackgroundExecute(async () =>
            {
                var iresp = await inRespTask;
                await nextTask(iresp);
            }, cToken: cToken);
        }

        /// <summary>
        /// Same chaining as above, except the next step runs through TryExecute directly instead of
        /// being started with Task.Run.
        /// </summary>
        public static async Task<CommBrokerResponse<TOut>> AndThenExecute<TIn, TOut>(this Task<CommBrokerResponse<TIn>> inRespTask, IExecutionBroker broker, Func<CommBrokerResponse<TIn>, Task<TOut>> nextTask, CancellationToken cToken = default)
        {
            return await broker.TryExecute(async () =>
            {
                var iresp = await inRespTask;
                return await nextTask(iresp);
            }, cToken: cToken);
        }

        public static async Task<CommBrokerResponse> AndThenExecute<TIn>(this Task<CommBrokerResponse<TIn>> inRespTask, IExecutionBroker broker, Func<CommBrokerResponse<TIn>, Task> nextTask, CancellationToken cToken = default)
        {
            return await broker.TryExecute(async () =>
            {
                var iresp = await inRespTask;
                await nextTask(iresp);
            }, cToken: cToken);
        }
        public static async Task<CommBrokerResponse<TOut>> AndThenExecute<TOut>(this Task<CommBrokerResponse> inRespTask, IExecutionBroker broker, Func<CommBrokerResponse, Task<TOut>> nextTask, CancellationToken cToken = default)
        {
            return await broker.TryExecute(async () =>
            {
                var iresp = await inRespTask;
                return await nextTask(iresp);
            }, cToken: cToken);
        }
        public static async Task<CommBrokerResponse> AndThenExecute(this Task<CommBrokerResponse> inRespTask, IExecutionBroker broker, Func<CommBrokerResponse, Task> nextTask, CancellationToken cToken = default)
        {
            return await broker.TryExecute(async () =>
            {
                var iresp = await inRespTask;
                await nextTask(iresp);
            }, cToken: cToken);
        }

        /// <summary>
        /// Passes an empty string as the default message, where the instance method defaults to
        /// null; the display service receives whichever value is given.
        /// </summary>
        public static async Task<CommBrokerResponse> DisplayErrorToUser(
            this Task<CommBrokerResponse> inRespTask, object viewModel, string message = "")
        {
            return (await inRespTask).DisplayErrorToUser(viewModel, message);
        }

        public static async Task<CommBrokerResponse<TOut>> DisplayErrorToUser<TOut>(
            this Task<CommBrokerResponse<TOut>> inRespTask, object viewModel, string message = "")
        {
            return (await inRespTask).DisplayErrorToUser(viewModel, message);
        }
    }
}
