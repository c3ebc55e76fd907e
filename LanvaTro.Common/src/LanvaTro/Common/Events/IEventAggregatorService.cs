/*
 * Declares an event aggregator that publishes event objects in three ways and subscribes targets,
 * plus an awaited handler for one event type.
 */
using System;
using System.Threading.Tasks;

namespace LanvaTro.Common.Events
{
    public interface IEventAggregatorService
    {
        void BeginPublish(Object eventObj);
        Task PublishAsync(Object eventObj);
        Task PublishOnBackgroundThreadAsync(Object eventObj);
        void Subscribe(Object target);
        void UnSubscribe(Object target);
    }

    public interface IHandleEvent<TEvent>
    {
        Task HandleEvent(TEvent eventData);
    }
}
