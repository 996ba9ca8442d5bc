/*
 * Holds the cmd strings that Sdk compares against to route common messages.
 */
namespace Cyrivan.Bili
{
    class CommonMsgType
    {
        public const string Gift = "LIVE_OPEN_PLATFORM_SEND_GIFT";
        public const string Danmu = "LIVE_OPEN_PLATFORM_DM";
        public const string SupperChat = "LIVE_OPEN_PLATFORM_SUPER_CHAT";
    }
}
