// Does the Unity game's part: joins the Sdk, then hands each input line "<type> <content>" to the
// native stand-in as the live room would send it.
using System;
using System.Runtime.InteropServices;
using Cyrivan.Bili;

static class Program
{
    [DllImport("bilisdk.dll", EntryPoint = "emit")]
    static extern void Emit(int type, string content);

    static void Main()
    {
        var sdk = new Sdk();
        sdk.ChatEvent += c => Console.WriteLine($"chat: {c.openId} {c.uname}: {c.msg}");
        sdk.GiftEvent += g => Console.WriteLine($"gift: {g.uname} sent {g.gift_num} x {g.gift_name}, price {g.price}");
        sdk.SupperChatEvent += s => Console.WriteLine($"super chat: {s.uname}: {s.message} ({s.rmb} rmb)");
        sdk.ConnectedEvent += () => Console.WriteLine("connected");
        sdk.DisconnectedEvent += () => Console.WriteLine("disconnected");
        sdk.Initilize();
        sdk.ShowLoginWindow();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var parts = line.Split(' ', 2);
            if (int.TryParse(parts[0], out var type))
                Emit(type, parts.Length > 1 ? parts[1] : "");
            else
                Console.Error.WriteLine($"expected \"<type> <content>\": {line}");
        }
        sdk.Terminate();
    }
}
