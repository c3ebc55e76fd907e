/*
 * Publishes events to subscribers in the same process, matched by reflection. Subscribe records
 * the first-parameter types of a target's public instance HandleEvent methods, keyed by a weak
 * reference to the target. Publishing finds each live subscriber whose recorded types include the
 * event's exact runtime type, invokes the matching HandleEvent, and treats its return value as a
 * Task. Because the references are weak, a registration does not keep its subscriber alive.
 * Cleanup, queued after subscribing, unsubscribing and BeginPublish, removes entries whose target
 * has been collected. The three publish methods differ in which thread runs the handlers and in
 * who waits for them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaTro.Common.Events
{
    public class EventAggregatorService : IEventAggregatorService
    {
        #region Private

        /// <summary>
        /// WeakReference does not override Equals, so a key matches only the same WeakReference
        /// instance. For that reason, a lookup by target scans every entry with TryGetTarget and
        /// compares references.
        /// </summary>
        private ConcurrentDictionary<WeakReference<object>, List<Type>> _eventRegistration = new ConcurrentDictionary<WeakReference<object>, List<Type>>();
        #endregion

        #region Public

        /// <summary>
        /// Returns at once. A background task blocks until every handler's Task finishes and then
        /// runs Cleanup, so the caller sees neither completion nor handler exceptions.
        /// </summary>
        public void BeginPublish(Object eventObj)
        {
            Task.Run(() =>
            {
                var eventType = eventObj.GetType();


                Task.WaitAll(GetSubscribers(eventType).Select(x => ExecuteHandleEventForType(x, eventObj)).ToArray());
                Cleanup();
            });
        }

        /// <summary>
        /// Each handler is invoked on the caller's thread and runs synchronously up to its first
        /// await. The returned task completes when all handlers have completed. No Cleanup is
        /// queued here.
        /// </summary>
        public Task PublishAsync(Object eventObj)
        {
            var eventType = eventObj.GetType();

            return Task.WhenAll(GetSubscribers(eventType).Select(x => ExecuteHandleEventForType(x, eventObj)).ToList());
        }

        public Task PublishOnBackgroundThreadAsync(Object eventObj)
        {
            var eventType = eventObj.GetType();

            // Task.Run moves even the synchronous part of each handler onto the thread pool. The
            // Task.Run overload that takes a Func<Task> unwraps the inner task, so WhenAll waits
            // for the handlers themselves.
            var executionList = GetSubscribers(eventType).Select(x => Task.Run(() => ExecuteHandleEventForType(x, eventObj))).ToList();

            Task.Run(() =>
            {
                Cleanup();
            });

            return Task.WhenAll(executionList);
        }

        public void Subscribe(Object target)
        {
            var handleTypes = GetHandleTypes(target.GetType());
            

            // A target with no HandleEvent methods is never registered, so it cannot receive
            // events.
            if (handleTypes.Any() == false)
            {
                return;
            }

            // Subscribing the same instance twice is a no-op. Its handled-type list is computed
            // only once, at the first registration.
            var registeredWeakItem = _eventRegistration.Where(x => x.Key.TryGetTarget(out object value) && value == target).Select(x => x.Key).FirstOrDefault();
            
            if (registeredWeakItem.IsNotNull())
            {
                return;
            }

            _eventRegistration.TryAdd(new WeakReference<object>(target), handleTypes);


            Task.Run(() =>
            {
                Cleanup();
            });

        }

        public void UnSubscribe(Object target)
        {
            // The target is found by reference equality. An unknown target only triggers Cleanup.
            var registeredWeakItem = _eventRegistration.Where(x => x.Key.TryGetTarget(out object value) && value == target).Select(x => x.Key).FirstOrDefault();
            if (registeredWeakItem.IsNotNull())
            {
                _eventRegistration.TryRemove(registeredWeakItem, out _);
            }

            Task.Run(() =>
            {
                Cleanup();
            });
        }

        #endregion

        #region Protected

        protected void Cleanup()
        {
            // ToList takes a snapshot of the dead entries before any removal starts.
            _eventRegistration.Where(x => x.Key.TryGetTarget(out object value) == false || value == null).ToList().ForEach(x =>
            {
                _eventRegistration.TryRemove(x.Key, out _);
            });
        }

        protected Task ExecuteHandleEventForType(object subscriber, Object eventObj)
        {
            // Runs on every publish, for every subscriber; the handler methods are not cached.
            var handleMethods = subscriber.GetType().GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).Where(x => x.Name == "HandleEvent").ToArray();

            foreach (var method in handleMethods)
            {
                // Types are compared for exact equality, so an event of a derived type does not
                // reach a handler declared for its base type. Only the first matching overload is
                // invoked, and the cast requires that it return a Task.
                if (method.GetParameters().FirstOrDefault().ParameterType == eventObj.GetType())
                {
                    return (Task)method.Invoke(subscriber, new object[] { eventObj });
                }
            }

            return Task.CompletedTask;
        }

        protected List<Type> GetHandleTypes(Type subscriberType)
        {
            // Each public instance HandleEvent overload contributes its first parameter type,
            // including overloads inherited from base classes.
            var handleMethods = subscriberType.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).Where(x => x.Name == "HandleEvent").ToArray();
            var result = new List<Type>();

            foreach(var method in handleMethods)
            {
                result.Add(method.GetParameters().FirstOrDefault().ParameterType);
            }

            return result;
        }

        protected List<object> GetSubscribers(Type eventType)
        {
            List<object> subscribers = new List<object>();

            _eventRegistration.Where(x => x.Value.Contains(eventType)).ToList().ForEach(x =>
            {
                // Entries whose target has been collected but not yet cleaned up are skipped here.
                if(x.Key.TryGetTarget(out var instance))
                {
                    subscribers.Add(instance);
                }
            });

            return subscribers;
        }
        #endregion
    }
}
