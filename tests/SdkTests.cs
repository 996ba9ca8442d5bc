/*
 * Drives Sdk through the native library's emit entry point and checks which events Sdk raised and
 * what reached standard error. Each test builds a fresh Sdk with Joined, which routes every event
 * into one shared list, and ends with Terminate so the next test can initialize again. Standard
 * error is redirected into a StringWriter for the test's lifetime, so logged errors can be
 * asserted, and Dispose restores it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Cyrivan.Bili;
using Xunit;

// Sdk's state is static, so the tests of this one class run one after another, each ending with Terminate.
public class SdkTests : IDisposable
{
    /// <summary>
    /// Feeds one message into the library as the live room would: type 1 carries a JSON command,
    /// the other types report connection state.
    /// </summary>
    [DllImport("bilisdk.dll", EntryPoint = "emit")]
    static extern void Emit(int type, string content);

    readonly TextWriter stderr = Console.Error;
    readonly StringWriter log = new StringWriter();
    readonly List<object> raised = new List<object>();

    /// <summary>
    /// xUnit builds a new instance per test, so each test starts with an empty log and an empty
    /// raised list.
    /// </summary>
    public SdkTests() => Console.SetError(log);

    public void Dispose() => Console.SetError(stderr);

    /// <summary>
    /// Chat, gift and super chat handlers add their info objects while connection handlers add
    /// strings, so one list records the order across all kinds.
    /// </summary>
    Sdk Joined()
    {
        var sdk = new Sdk();
        sdk.ChatEvent += raised.Add;
        sdk.GiftEvent += raised.Add;
        sdk.SupperChatEvent += raised.Add;
        sdk.ConnectedEvent += () => raised.Add("connected");
        sdk.DisconnectedEvent += () => raised.Add("disconnected");
        sdk.Initilize();
        return sdk;
    }

    const string Chat = "{\"cmd\":\"LIVE_OPEN_PLATFORM_DM\",\"data\":{\"open_id\":\"o1\",\"uname\":\"u\",\"msg\":\"m\",\"uface\":\"f\"}}";

    [Fact]
    public void InitilizeDeliversMessagesAndRunsOnlyOnce()
    {
        var sdk = Joined();
        // A second Sdk initialized while the first is live is refused with a logged error, so its
        // handler must never fire.
        var second = new Sdk();
        second.ChatEvent += c => raised.Add("second");
        second.Initilize();
        Emit(1, Chat);
        sdk.Terminate();
        Assert.Contains("只能初始化一次", log.ToString());
        Assert.Equal("m", Assert.IsType<ChatInfo>(Assert.Single(raised)).msg);
    }

    [Fact]
    public void ShowLoginWindowOnceUntilClosed()
    {
        var sdk = Joined();
        sdk.ShowLoginWindow();
        Assert.DoesNotContain("显示窗口失败", log.ToString());
        sdk.ShowLoginWindow();
        Assert.Contains("显示窗口失败", log.ToString());
        // Closing returns true only while a window is open, so the second call finds nothing.
        Assert.True(Native.CloseWindow());
        Assert.False(Native.CloseWindow());
        sdk.Terminate();
    }

    [Fact]
    public void LiveMessagesRaiseTheirEvents()
    {
        var sdk = Joined();
        Emit(1, Chat);
        Emit(1, "{\"cmd\":\"LIVE_OPEN_PLATFORM_SEND_GIFT\",\"data\":{\"open_id\":\"o2\",\"uname\":\"u2\",\"uface\":\"f2\",\"gift_id\":7,\"gift_name\":\"g\",\"gift_num\":3,\"price\":100}}");
        Emit(1, "{\"cmd\":\"LIVE_OPEN_PLATFORM_SUPER_CHAT\",\"data\":{\"open_id\":\"o3\",\"uname\":\"u3\",\"uface\":\"f3\",\"message\":\"s\",\"rmb\":30.5}}");
        // A like command has no event of its own; it is only logged as unrecognized, which keeps
        // the count at three.
        Emit(1, "{\"cmd\":\"LIVE_OPEN_PLATFORM_LIKE\",\"data\":{}}");
        sdk.Terminate();
        Assert.Equal(3, raised.Count);
        var chat = Assert.IsType<ChatInfo>(raised[0]);
        Assert.Equal(("o1", "u", "m", "f"), (chat.openId, chat.uname, chat.msg, chat.uface));
        var gift = Assert.IsType<GiftInfo>(raised[1]);
        Assert.Equal(("o2", "u2", "f2", 7, "g", 3, 100), (gift.openId, gift.uname, gift.uface, gift.gift_id, gift.gift_name, gift.gift_num, gift.price));
        var superChat = Assert.IsType<SupperChatInfo>(raised[2]);
        Assert.Equal(("o3", "u3", "f3", "s", 30.5f), (superChat.openId, superChat.uname, superChat.uface, superChat.message, superChat.rmb));
        Assert.Contains("unrecognized common msg", log.ToString());
    }

    [Fact]
    public void ConnectionStateIsReported()
    {
        var sdk = Joined();
        // Type 3 reports connected, types 2 and 4 both report disconnected, and the undefined type
        // 5 is only logged.
        Emit(3, "");
        Emit(2, "error");
        Emit(4, "");
        Emit(5, "");
        sdk.Terminate();
        Assert.Equal(new object[] { "connected", "disconnected", "disconnected" }, raised);
        Assert.Contains("not defined MsgType:5", log.ToString());
    }

    [Fact]
    public void TerminateClosesTheLoginWindowAndAllowsInitilize()
    {
        var sdk = Joined();
        sdk.ShowLoginWindow();
        sdk.Terminate();
        Assert.False(Native.CloseWindow());
        sdk = Joined();
        Emit(3, "");
        sdk.Terminate();
        Assert.Equal("connected", Assert.Single(raised));
        Assert.DoesNotContain("只能初始化一次", log.ToString());
    }

    [Fact]
    public void CallbackOutlivesAGarbageCollection()
    {
        var sdk = Joined();
        // Collecting with finalizers in between checks that the delegate handed to native code
        // stays reachable until Terminate.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        Emit(3, "");
        sdk.Terminate();
        Assert.Equal("connected", Assert.Single(raised));
    }

    [Fact]
    public void ChatAfterTerminateRaisesNothing()
    {
        Joined().Terminate();
        // Once terminated, an emitted chat must reach no handler.
        Emit(1, Chat);
        Assert.Empty(raised);
    }
}
