/*
 * Wraps any object in a JSON envelope that records the object's short type name and carries its
 * JSON as a nested string.
 */
using Newtonsoft.Json;

namespace LanvaTro.Common.CommHub.Client.Models
{
    public class JsonCommand
    {
        public static string GetCommandJson(object content)
        {
            return JsonConvert.SerializeObject(GetCommand(content));
        }

        public static JsonCommand GetCommand(object content)
        {
            // Content is serialized separately, so the envelope holds JSON inside a JSON string; a
            // null content throws when GetType is called.
            return new JsonCommand { CommandType = content.GetType().Name, Content = JsonConvert.SerializeObject(content) };
        }

        public static JsonCommand UnwrapResponse(string response)
        {
            // Parses only the envelope; Content is still a JSON string that the caller must
            // deserialize itself.
            return JsonConvert.DeserializeObject<JsonCommand>(response);
        }

        public string CommandType { get; set; }
        public string Content { get; set; }
    }
}
