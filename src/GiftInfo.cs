/*
 * Holds one gift event; Json.NET fills it from the data object of a common message.
 */
using Newtonsoft.Json;

namespace Cyrivan.Bili
{
    public class GiftInfo
    {
        [JsonProperty("open_id")]
        public string openId;
        public string uname;
        public string uface;
        public int gift_id;
        public string gift_name;
        public int gift_num;
        public int price;
    }
}
