/*
 * Runs a group of actions through ExecutionBroker as one transaction. Each overridden execution
 * method records its task in _responseTasks before awaiting it, and records the finished response
 * in _responses. A caller starts the actions, awaits WhenAll, and then calls HasErrors,
 * EnsureSuccessfullResult or DisplayErrorsToUser. GetAggregateException folds every errored
 * response into one AggregateException with a translated message. The fluent methods return the
 * broker itself so these calls can be chained.
 */
using LanvaTro.Common.I18N;
using LanvaTro.Common.UserInteraction;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LanvaTro.Common.ErrorHandling
{
	public sealed class TransactionExecutionBroker : ExecutionBroker, IDisposable, ITransactionExecutionBroker
	{
		//fields
		private readonly ITranslationService _translationService;
		/// <summary>
		/// Finished responses of the wrapped calls. A bag keeps no order, so combined error
		/// messages may come out in any order.
		/// </summary>
		private ConcurrentBag<IBrokerTransactionResponse> _responses = new ConcurrentBag<IBrokerTransactionResponse>();
		/// <summary>
		/// Tasks of every wrapped call, added while still pending so WhenAll can wait for calls
		/// that have not finished yet.
		/// </summary>
		private List<Task> _responseTasks = new List<Task>();

		//constructor
		internal TransactionExecutionBroker(IUserDisplayService displayErrorService, ITranslationService translationService, ILoggerFactory loggerFactory) : base(displayErrorService, translationService, loggerFactory) 
		{ 
			_translationService = translationService;
		}

		//Properties
		public bool HasErrors => _responses.Any(x => x.IsError);

		//methods
		//AreYouSureTryExecute
		public override async Task<CommBrokerResponse<T>> AreYouSureTryExecute<T>(object parentViewModel, string message, Func<Task<T>> action, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = new CancellationToken())
		{
			var task = base.AreYouSureTryExecute<T>(parentViewModel, message, action, onErrorCustomHandler, allowUserPrompts, cToken);
			// Registered before the await, so a WhenAll running at the same time already counts
			// this call.
			_responseTasks.Add(task);
			var response = await task;
			// The base runs the action through TryExecute, which has recorded the response already, unless it was cancelled before it ran
			if (!_responses.Contains(response)) _responses.Add(response);
			return response;
		}

		public override async Task<CommBrokerResponse<T>> AreYouSureTryExecute<T>(object parentViewModel, string message, Func<Task<T>> action, int attemptRetryCount, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = new CancellationToken())
		{
			var task = base.AreYouSureTryExecute(parentViewModel, message, action, attemptRetryCount, onErrorCustomHandler, allowUserPrompts, cToken);
			_responseTasks.Add(task);
			var response = await task;
			// Same check as the overload above, so a response that the nested TryExecute already
			// stored is not counted twice.
			if (!_responses.Contains(response)) _responses.Add(response);
			return response;
		}

		public override async Task<CommBrokerResponse> AreYouSureTryExecute(object parentViewModel, string message, Func<Task> action, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = new CancellationToken())
		{
			// Unlike the generic overloads, this one does not add the response; it reaches
			// _responses only through whichever overridden method the base calls.
			var task = base.AreYouSureTryExecute(parentViewModel, message, action, onErrorCustomHandler, allowUserPrompts, cToken);
			_responseTasks.Add(task);
			return await task;
		}

		public override async Task<CommBrokerResponse> AreYouSureTryExecute(object parentViewModel, string message, Func<Task> action, int attemptRetryCount, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = new CancellationToken())
		{
			var task = base.AreYouSureTryExecute(parentViewModel, message, action, attemptRetryCount, onErrorCustomHandler, allowUserPrompts, cToken);
			_responseTasks.Add(task);
			return await task;
		}

		//DisplayErrorsToUser
		public ITransactionExecutionBroker DisplayErrorsToUser(object parentViewModel, Func<AggregateException,string> getMessage)
		{
			// getMessage runs only when there are errors, receiving the aggregate built from the
			// joined per-error messages.
			var aggregateException = GetAggregateException();
			if (aggregateException == null) return this;
			// The custom text goes through the other overload, which translates it and builds a
			// fresh aggregate from the same errors.
			DisplayErrorsToUser(parentViewModel, getMessage.Invoke(aggregateException));
			return this;
		}

		//DisplayErrorsToUser
		public ITransactionExecutionBroker DisplayErrorsToUser(object parentViewModel, string message = null)
		{
			// With no message, the per-error translated lines are joined; otherwise the given
			// message is translated.
			var aggregateException = GetAggregateException(message);
			if (aggregateException == null) return this;
			// DisplayErrorService comes from the base broker and shows the message together with
			// the aggregate.
			DisplayErrorService.ShowError(parentViewModel, aggregateException.Message, aggregateException);
			return this;
		}

		//Dispose
		public void Dispose()
		{
			// Afterwards GetAggregateException returns null, so EnsureSuccessfullResult and
			// DisplayErrorsToUser do nothing; _responseTasks is kept.
			_responses = null;
		}

		//EnsureSuccessfullResult
		public ITransactionExecutionBroker EnsureSuccessfullResult(string message = null)
		{
			// Returns this when nothing failed so the chain can go on, and throws the combined
			// exception otherwise.
			var aggregateException = GetAggregateException(message);
			if (aggregateException == null) return this;
			throw aggregateException;
		}

		//TryBackgroundExecute
		public override async Task<CommBrokerResponse<T>> TryBackgroundExecute<T>(Func<Task<T>> action, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = new CancellationToken())
		{
			var task = base.TryBackgroundExecute(action, onErrorCustomHandler, allowUserPrompts, cToken);
			_responseTasks.Add(task);
			var response = await task;
			// The background and plain overloads add every response unconditionally, errors and
			// successes alike.
			_responses.Add(response);
			return response;
		}

		public override async Task<CommBrokerResponse<T>> TryBackgroundExecute<T>(Func<Task<T>> action, int attemptRetryCount, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = new CancellationToken())
		{
			var task = base.TryBackgroundExecute(action, attemptRetryCount, onErrorCustomHandler, allowUserPrompts, cToken);
			_responseTasks.Add(task);
			var response = await task;
			_responses.Add(response);
			return response;
		}

		public override async Task<CommBrokerResponse> TryBackgroundExecute(Func<Task> action, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = new CancellationToken())
		{
			var task = base.TryBackgroundExecute(action, onErrorCustomHandler, allowUserPrompts, cToken);
			_responseTasks.Add(task);
			var response = await task;
			_responses.Add(response);
			return response;
		}

		public override async Task<CommBrokerResponse> TryBackgroundExecute(Func<Task> action, int attemptRetryCount, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = new CancellationToken())
		{
			var task = base.TryBackgroundExecute(action, attemptRetryCount, onErrorCustomHandler, allowUserPrompts, cToken);
			_responseTasks.Add(task);
			var response = await task;
			_responses.Add(response);
			return response;
		}

		//TryExecute
		public override async Task<CommBrokerResponse<T>> TryExecute<T>(Func<Task<T>> action, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = new CancellationToken())
		{
			var task = base.TryExecute(action, onErrorCustomHandler, allowUserPrompts, cToken);
			_responseTasks.Add(task);
			var response = await task;
			_responses.Add(response);
			return response;
		}

		public override async Task<CommBrokerResponse<T>> TryExecute<T>(Func<Task<T>> action, int attemptRetryCount, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = new CancellationToken())
		{
			var task = base.TryExecute(action, attemptRetryCount, onErrorCustomHandler, allowUserPrompts, cToken);
			_responseTasks.Add(task);
			var response = await task;
			_responses.Add(response);
			return response;
		}

		public override async Task<CommBrokerResponse> TryExecute(Func<Task> action, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = new CancellationToken())
		{
			var task = base.TryExecute(action, onErrorCustomHandler, allowUserPrompts, cToken);
			_responseTasks.Add(task);
			var response = await task;
			_responses.Add(response);
			return response;
		}

		public override async Task<CommBrokerResponse> TryExecute(Func<Task> action, int attemptRetryCount, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = new CancellationToken())
		{
			var task = base.TryExecute(action, attemptRetryCount, onErrorCustomHandler, allowUserPrompts, cToken);
			_responseTasks.Add(task);
			var response = await task;
			_responses.Add(response);
			return response;
		}




		//WhenAll
		public async Task<ITransactionExecutionBroker> WhenAll()
		{
			// With no tracked tasks, WhenAll returns at once.
			if (_responseTasks.Any())
			{
				int numTasks = 0;
				do
				{
					// Count before the await, so tasks added during it are detected.
					numTasks = _responseTasks.Count();
					// ToList snapshots the list because continuations may add to it while the wait
					// is running. For example, with 2 tasks where one action starts a third call,
					// the count becomes 3, which differs from 2, so the loop waits on all 3. The
					// next pass sees 3 again and stops.
					await Task.WhenAll(_responseTasks.ToList());
				} while (numTasks != _responseTasks.Count());	//until the number of tasks stops growing...
			}
			return this;
		}

		//Private
		private AggregateException GetAggregateException(string message = null)
		{
			// "!= true" covers both a null bag and one without errors, so either case yields null.
			if (_responses?.Any(x => x.IsError) != true) return null;
			if (string.IsNullOrEmpty(message))
			{
				var stb = new StringBuilder();
				foreach(var errorResponse in _responses.Where(x=>x.IsError))
				{
					// One line per error; when Translate returns null, the raw exception message
					// is used instead.
					stb.AppendLine(_translationService.Translate(errorResponse.Exception.Message) ?? errorResponse.Exception.Message);
				}
				message = stb.ToString();
			}
			else message = _translationService.Translate(message) ?? message;
			// The inner exceptions are exactly the errored responses' exceptions, while the
			// message is either the joined lines or the caller's translated text.
			return new AggregateException(message, _responses.Where(x => x.IsError).Select(x => x.Exception));
		}
	}
}
