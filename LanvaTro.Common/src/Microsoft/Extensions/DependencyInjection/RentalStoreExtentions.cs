using System;
using LanvaTro.Common.Caching;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class RentalStoreExtentions
    {
        /// <summary>
        /// Appends the Rental Store Services 
        /// </summary>
        /// <typeparam name="T">The return Type</typeparam>
        /// <param name="sc">The <see cref="IServiceCollection"/> to add services to.</param>
        /// <param name="factory">The <see cref="Func{IServiceProvider, T}	"/> which provides the rentals</param>
        /// <param name="onRentalCheckout">An <see cref="Action{T}"/> to call when a rented item is checked-out</param>
        /// <param name="onRentalReturn">An <see cref="Action{T}"/> to call when a rented item is checked-in</param>
        /// <param name="onValidateRental">An <see cref="Func{QueueTrackingWrapper{T},Boolean}"/> to call when a rented item is checked-out, but before onRentalCheckout is called.
        /// if false, then <see cref="RentalStore{T}.OnValidateRental"/> is called prior to onRentalCheckout</param>
        /// <param name="onRentalDestroy">An <see cref="Action{T}"/> to call when a rented item has it's lifetime expire</param>
        /// <param name="minPoolCount">The minimum amount of items to keep in the rented pool</param>
        /// <param name="maxPoolCount">How many items to allow being rented out</param>
        /// <param name="lifespan">The "Max" Lifespan before the item is destroyed</param>
        /// <param name="maxWaitSeconds">How long Rental.Get() can wait before throwing</param>
        public static void AddRentalStore<T>(this IServiceCollection sc, Func<IServiceProvider, T> factory,  Action<T> onRentalCheckout = null, Action<T> onRentalReturn = null, Func<QueueTrackingWrapper<T>, bool> onValidateRental = null, Action<T> onRentalDestroy = null, int minPoolCount = 0, int maxPoolCount = 100, TimeSpan? lifespan = null, int maxWaitSeconds = 60)
        {
            sc.AddSingleton(new RentalActionHandler<T>
        {
            OnRentalReturn = onRentalReturn,
            OnRentalCheckout = onRentalCheckout,
            OnValidateRental = onValidateRental,
            OnRentalDestroy = onRentalDestroy,
            MinPoolCount = minPoolCount,
            MaxPoolCount = maxPoolCount,
            Lifespan = lifespan,
            MaxWaitSeconds = maxWaitSeconds
        });

            sc.AddSingleton(sp => ActivatorUtilities.CreateInstance<RentalStore<T>>(sp, factory));
            sc.AddTransient<Rental<T>>();
        }
    }
}
