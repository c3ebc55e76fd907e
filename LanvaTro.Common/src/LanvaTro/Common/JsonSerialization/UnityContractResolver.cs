/*
 * Makes Json.NET obtain the instances it deserializes into from a Unity container rather than by
 * plain construction, so those objects come with their registered dependencies. Only the creator
 * changes; the members are still found by the default contract logic.
 */
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;

namespace LanvaTro.Common.JsonSerialization
{
    public class UnityContractResolver : DefaultContractResolver
    {
        private readonly IUnityContainer _container;
        public UnityContractResolver(IUnityContainer container)
        {
            _container = container;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var contract = base.CreateObjectContract(objectType);

            // Json.NET calls this each time it needs a new instance of objectType, so the
            // container's registration decides whether that instance is new or shared.
            contract.DefaultCreator = () =>
            {
                var resolved = _container.Resolve(objectType);
                // This cast succeeds only for types that implement ICollection<object> itself; a
                // List<string> does not, because ICollection<T> is invariant.
                var resolvedAsCollection = resolved as ICollection<object>;

                if (resolvedAsCollection.IsNotNull() && resolvedAsCollection.Any())
                {
                    // Emptying the collection first means the deserialized items are not appended
                    // to items the container already put in it.
                    resolvedAsCollection.Clear();
                }

                return resolved;
            };
            return contract;
        }
    }
}
