/*
 * Points Json.NET's global default settings at a contract resolver built from the Unity container,
 * keeping any other default settings already registered.
 */
using System.Net.Http;
using LanvaTro.Common;
using LanvaTro.Common.Caching;
using Microsoft.Extensions.DependencyInjection;

using System.Runtime.Serialization.Json;
using LanvaTro.Common.JsonSerialization;
using Newtonsoft.Json;
using Unity;

namespace Unity
{
    public static class ExtensionMethods
    {
        public static IUnityContainer MakeJsonConvertUseUnity(this IUnityContainer container)
        {
            var curSettings = JsonConvert.DefaultSettings?.Invoke() ?? new Newtonsoft.Json.JsonSerializerSettings();
            curSettings.ContractResolver = new UnityContractResolver(container);
            // The lambda returns the same settings instance every time, so every JsonConvert call
            // that uses the defaults shares it.
            JsonConvert.DefaultSettings = () => curSettings;
            return container;
        }
    }
}
