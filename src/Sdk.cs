/*
 * Wraps the native SDK behind one static instance and typed C# events. Initilize records the
 * instance, and extends PATH with the plugin folder. It then copies the JSON config into unmanaged
 * memory for Native.Init and registers the static OnMsg callback. Native messages arrive in OnMsg,
 * which sorts them by numeric type. Common messages are parsed as JSON and routed by their cmd
 * field to the chat, gift or super chat event; the other types raise the connection events.
 * Terminate frees the config memory, closes the window and clears the instance, so Initilize can
 * run again.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using AOT;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Cyrivan.Bili
{
    public class Sdk
    {
        public static string PluginDirForBuild
        {
            get
            {
                return "Plugins/x86_64";
            }
        }
        /// <summary>
        /// Application.dataPath joined with "Plugins/x86_64", giving an absolute folder inside the
        /// player's data directory.
        /// </summary>
        static string QtPath { get => Path.Combine(Application.dataPath, PluginDirForBuild); }
        /// <summary>
        /// Unmanaged ANSI copy of config, allocated in Initilize and released only by Terminate.
        /// </summary>
        IntPtr ptrConfig;
        /// <summary>
        /// OnMsg is static and gets no object from native code, so it reaches the events through
        /// this field; while it is null, messages are dropped.
        /// </summary>
        static Sdk instance;
        // Kept so the native side's pointer stays valid after a garbage collection.
        static readonly Native.MsgCallBack msgCallBack = OnMsg;

        /// <summary>
        /// The env entry builds the same plugin folder from the product name, relative to the
        /// working directory.
        /// </summary>
        readonly string config = $"{{\"log\":{{\"level\":\"debug\",\"file_path\":\"bili.log\",\"max_file\":5,\"max_size\":1}},\"http\":{{\"host\":\"https://live-open.biliapi.com\"}},\"ak\":{{\"appid\":\"YOUR_APP_ID\",\"sercet\":\"YOUR_APP_SECRET\"}}, \"env\":\"{Application.productName}_Data/Plugins/x86_64\",\"ws\":{{\"open\":1}}}}";

        public event Action<ChatInfo> ChatEvent;

        public event Action<SupperChatInfo> SupperChatEvent;
        public event Action<GiftInfo> GiftEvent;
        public event Action DisconnectedEvent;
        public event Action ConnectedEvent;

        /// <summary>
        /// The numbers must match the ints the native side sends: Common is 1, so Error is 2,
        /// Connected 3 and Disconnected 4.
        /// </summary>
        enum MsgType
        {
            /// <summary>
            /// 飘屏和礼物
            /// </summary>
            Common = 1,
            Error,
            /// <summary>
            /// 已建立长连
            /// </summary>
            Connected,
            /// <summary>
            /// 长连已断开
            /// </summary>
            Disconnected,
        }


        public void Terminate()
        {
            // This memory must be freed only once; calling Initilize again allocates a new block.
            Marshal.FreeHGlobal(ptrConfig);
            Native.CloseWindow();
            instance = null;
        }

        void SetPath()
        {
            var path = Environment.GetEnvironmentVariable("PATH");
            // The separator is Windows' ';'. The change applies to this process only, and it is
            // made before Native.Init so the DLL loader can find libraries in QtPath.
            path = $"{path};{QtPath}";
            Debug.Log(path);
            Environment.SetEnvironmentVariable("PATH", path);
        }

        /// <summary>
        /// 初始化sdk
        /// </summary>
        public void Initilize()
        {
            // A second call logs an error and returns before touching native state, so the first
            // registration stays in force.
            if (instance != null)
            {
                Debug.LogError("只能初始化一次");
                return;
            }

            instance = this;

            SetPath();

            ptrConfig = Marshal.StringToHGlobalAnsi(config);
            //初始化
            Native.Init(ptrConfig);
            //设置回调
            Native.RegisterMsgCallback(msgCallBack);
        }

        public void ShowLoginWindow()
        {
            Debug.Log("显示b站登录窗口");
            if (!Native.ShowLoginWindow())
            {
                Debug.LogError("显示窗口失败");
            }
        }

        /// <summary>
        /// Lets the static method be called from native code under AOT compilation such as IL2CPP.
        /// </summary>
        [MonoPInvokeCallback(typeof(Native.MsgCallBack))]
        static void OnMsg(int type, string content)
        {
            // An unknown value such as 0 or 5 is logged and ignored instead of being cast.
            if (!Enum.IsDefined(typeof(MsgType), type))
            {
                Debug.LogError($"not defined MsgType:{type}, content:{content}");
                return;
            }
            var msgType = (MsgType)type;
            if (msgType == MsgType.Common)
            {
                OnCommonMsg(content);
            }
            else if (msgType == MsgType.Error || msgType == MsgType.Disconnected)
            {
                // Both an error and a lost connection raise the same DisconnectedEvent.
                Debug.LogError($"MsgType:{msgType}, content:{content}");
                //sdk出错，提示用户重新登录
                instance?.DisconnectedEvent?.Invoke();
            }
            else if (msgType == MsgType.Connected)
            {
                //长连建立
                instance?.ConnectedEvent?.Invoke();
            }
        }

        static void OnCommonMsg(string content)
        {
            //根据cmd处理
            JObject root = JObject.Parse(content);

            var cmd = root.Value<string>("cmd");

            JToken data = root["data"];

            // Each branch uses ToObject to map data fields to the class's fields by name; open_id
            // maps through JsonProperty.
            if (cmd == CommonMsgType.Danmu)
            {
                var chatInfo = data.ToObject<ChatInfo>();
                instance?.OnChat(chatInfo);
            }
            else if (cmd == CommonMsgType.Gift)
            {
                var gift = data.ToObject<GiftInfo>();
                instance?.OnGift(gift);
            }
            else if (cmd == CommonMsgType.SupperChat)
            {
                var superChat = data.ToObject<SupperChatInfo>();
                instance?.OnSupperChat(superChat);
            }
            else
            {
                Debug.LogError($"unrecognized common msg:{content}");
            }
        }

        /// <summary>
        /// These instance methods exist because events can only be raised from inside their own
        /// class, and OnCommonMsg is static.
        /// </summary>
        void OnSupperChat(SupperChatInfo supperChatInfo)
        {
            SupperChatEvent?.Invoke(supperChatInfo);
        }

        void OnChat(ChatInfo chatInfo)
        {
            ChatEvent?.Invoke(chatInfo);
        }

        void OnGift(GiftInfo giftInfo)
        {
            GiftEvent?.Invoke(giftInfo);
        }
    }
}
