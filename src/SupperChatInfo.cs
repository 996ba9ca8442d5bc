/*
 * Holds one super chat message, which Sdk deserializes from a message's data object.
 */
using Newtonsoft.Json;

namespace Cyrivan.Bili
{
    public class SupperChatInfo
    {
        [JsonProperty("open_id")]
        public string openId;
        public string uname;
        public string uface;
        public string message;
        public float rmb;
    }
}
