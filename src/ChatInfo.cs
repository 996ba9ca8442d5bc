/*
 * Holds one chat message from the live feed; Json.NET fills it from a message's data object.
 */
using Newtonsoft.Json;

namespace Cyrivan.Bili
{
    public class ChatInfo
    {
        [JsonProperty("open_id")]
        public string openId;
        public string uname;
        public string msg;
        public string uface;
    }
}
