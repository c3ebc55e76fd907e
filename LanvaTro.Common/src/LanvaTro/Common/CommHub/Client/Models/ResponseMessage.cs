/*
 * Response shapes returned by the hub: one holds the reply as a raw string, and the generic form
 * holds it already typed.
 */
using Newtonsoft.Json;

namespace LanvaTro.Common.CommHub.Client.Models
{
    public class ResponseMessage
    {
        public string Id { get; set; }
        public string Response { get; set; }
        public string To { get; set; }
        public bool IsSuccess { get; set; }        

    }

    public class ResponseMessage<T>
    {
        public string Id { get; set; }
        public T Response { get; set; }
        public string To { get; set; }
        public bool IsSuccess { get; set; }
    }

    

    public static class ExtentionMethods
    {
        /// <summary>
        /// Parses the raw Response string into T using Json.NET.
        /// </summary>
        public static T DeserializeResponse<T>(this ResponseMessage message)
        {
            return JsonConvert.DeserializeObject<T>(message.Response);
        }
    }
}
