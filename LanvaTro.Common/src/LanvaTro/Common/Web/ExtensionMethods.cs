/*
 * Two HttpResponseMessage helpers: one reads the body as text and deserializes it with Json.NET,
 * and the other throws an exception supplied by the caller when the status code is not successful.
 */
using System;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using LanvaTro.Common.Models;
using Newtonsoft.Json;

namespace LanvaTro.Common.Web
{
    public static class ExtensionMethods
    {
        public static async Task<T> DeserializeContent<T>(this HttpResponseMessage response, JsonSerializerSettings settings = null)
        {
            // Without settings, JsonConvert falls back to JsonConvert.DefaultSettings when those
            // are set.
            return settings==null ? JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync()) : JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync(), settings);
        }

        public static async Task EnsureSuccessfulResponse(this HttpResponseMessage response, Func<Task<Exception>> OnException)
        {
            if (!response.IsSuccessStatusCode)
            {
                // The factory is called only on failure, and the Exception it returns is thrown.
                throw await OnException();
            }
        }
    }
}
