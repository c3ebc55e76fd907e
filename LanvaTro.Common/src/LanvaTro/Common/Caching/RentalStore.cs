/*
 * Pools items made by a factory and hands them out one rental at a time. RentalStore counts free
 * rental slots with a semaphore sized by MaxPoolCount and keeps idle items in a queue. Checkout
 * reuses the first queued item that still passes validation, destroying any that fail, or makes a
 * new item. Return runs the return callback, puts the item back in the queue or destroys it, and
 * frees a slot. Rental wraps one checkout, so a using block returns the item on Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace LanvaTro.Common.Caching
{
    /// <summary>An item of a rental pool with the time it was made.</summary>
    public class QueueTrackingWrapper<T>
    {
        public QueueTrackingWrapper(T item)
        {
            Item = item;
            Created = DateTime.UtcNow;
        }

        public T Item { get; }
        public DateTime Created { get; }
        /// <summary>
        /// Checkout increments this each time the item goes out, so a reused item counts every
        /// rental.
        /// </summary>
        public int RentalCount { get; internal set; }
    }

    /// <summary>The callbacks and limits of one rental pool, as AddRentalStore registers them.</summary>
    public class RentalActionHandler<T>
    {
        public Action<T> OnRentalCheckout { get; set; }
        public Action<T> OnRentalReturn { get; set; }
        public Func<QueueTrackingWrapper<T>, bool> OnValidateRental { get; set; }
        public Action<T> OnRentalDestroy { get; set; }
        public int MinPoolCount { get; set; }
        /// <summary>
        /// Limits how many items are rented out at once, not how many are made. It must be above
        /// zero, because SemaphoreSlim rejects a maximum count of zero.
        /// </summary>
        public int MaxPoolCount { get; set; } = 100;
        /// <summary>
        /// Null means items never expire.
        /// </summary>
        public TimeSpan? Lifespan { get; set; }
        /// <summary>
        /// How long Checkout waits for a free slot before it throws TimeoutException.
        /// </summary>
        public int MaxWaitSeconds { get; set; } = 60;
    }

    /// <summary>A pool of items made by a factory: at most MaxPoolCount are rented out at once.</summary>
    public class RentalStore<T>
    {
        private readonly RentalActionHandler<T> _handler;
        private readonly IServiceProvider _serviceProvider;
        private readonly Func<IServiceProvider, T> _factory;
        private readonly ConcurrentQueue<QueueTrackingWrapper<T>> _pool = new ConcurrentQueue<QueueTrackingWrapper<T>>();
        private readonly SemaphoreSlim _available;

        public RentalStore(RentalActionHandler<T> handler, IServiceProvider serviceProvider, Func<IServiceProvider, T> factory)
        {
            _handler = handler;
            _serviceProvider = serviceProvider;
            _factory = factory;
            // Every slot starts free. Each Checkout takes one slot and each Return gives it back.
            _available = new SemaphoreSlim(handler.MaxPoolCount, handler.MaxPoolCount);
            // MinPoolCount items are made up front, so the factory already runs in the
            // constructor.
            for (var i = 0; i < handler.MinPoolCount; i++)
                _pool.Enqueue(new QueueTrackingWrapper<T>(factory(serviceProvider)));
        }

        /// <summary>
        /// Counts only the idle items in the queue, not the rented ones.
        /// </summary>
        public int PooledCount => _pool.Count;

        /// <summary>An item is valid while its lifespan has not run out.</summary>
        public virtual bool OnValidateRental(QueueTrackingWrapper<T> wrapper)
        {
            // Example: with a 10-minute lifespan, an item made 12 minutes ago fails this check and
            // is destroyed instead of reused.
            return _handler.Lifespan == null || DateTime.UtcNow - wrapper.Created < _handler.Lifespan;
        }

        public QueueTrackingWrapper<T> Checkout()
        {
            // Blocks the calling thread for up to MaxWaitSeconds while MaxPoolCount rentals are
            // already out.
            if (!_available.Wait(TimeSpan.FromSeconds(_handler.MaxWaitSeconds)))
                throw new TimeoutException($"No {typeof(T).Name} was returned to the rental store within {_handler.MaxWaitSeconds} seconds");

            QueueTrackingWrapper<T> wrapper = null;
            while (wrapper == null && _pool.TryDequeue(out var pooled))
            {
                // An item is kept only if both checks pass: the handler's callback (treated as
                // true when none is set) and the lifespan check. Each failing item is destroyed
                // and the next one is tried.
                if ((_handler.OnValidateRental?.Invoke(pooled) ?? true) && OnValidateRental(pooled))
                    wrapper = pooled;
                else
                    Destroy(pooled);
            }

            // An empty queue, or one whose items were all rejected, leads to a freshly made item.
            wrapper = wrapper ?? new QueueTrackingWrapper<T>(_factory(_serviceProvider));
            wrapper.RentalCount++;
            _handler.OnRentalCheckout?.Invoke(wrapper.Item);
            return wrapper;
        }

        public void Return(QueueTrackingWrapper<T> wrapper)
        {
            _handler.OnRentalReturn?.Invoke(wrapper.Item);
            // Only the lifespan check runs here. The handler's validation callback runs at the
            // next Checkout.
            if (OnValidateRental(wrapper))
                _pool.Enqueue(wrapper);
            else
                Destroy(wrapper);
            // The slot is freed after the item is back in the queue, so a waiting Checkout can
            // reuse it. Return must be called once per Checkout: releasing more than MaxPoolCount
            // slots throws SemaphoreFullException.
            _available.Release();
        }

        private void Destroy(QueueTrackingWrapper<T> wrapper)
        {
            // The destroy callback runs before the item is disposed.
            _handler.OnRentalDestroy?.Invoke(wrapper.Item);
            (wrapper.Item as IDisposable)?.Dispose();
        }
    }

    /// <summary>One rental: Get checks an item out of the store, Dispose returns it.</summary>
    public class Rental<T> : IDisposable
    {
        private readonly RentalStore<T> _store;
        private QueueTrackingWrapper<T> _wrapper;

        public Rental(RentalStore<T> store)
        {
            _store = store;
        }

        public T Get()
        {
            // Repeated Get calls return the same item and take only one slot.
            _wrapper = _wrapper ?? _store.Checkout();
            return _wrapper.Item;
        }

        public void Dispose()
        {
            // Makes Dispose safe to call twice, and a no-op when Get was never called. After
            // Dispose, Get checks out a new item.
            if (_wrapper == null) return;
            _store.Return(_wrapper);
            _wrapper = null;
        }
    }
}
