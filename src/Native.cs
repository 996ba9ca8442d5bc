/*
 * Declares the entry points of the native bilisdk.dll library and the user32 window functions, and
 * wraps two of them for Sdk. Sdk calls Init with an unmanaged config string, then
 * RegisterMsgCallback, and later ShowLoginWindow and CloseWindow. ShowLoginWindow makes whatever
 * window is in the foreground the parent of the native login dialog. CloseWindow looks among
 * top-level windows titled with the product name for one whose class equals windowClassName, and
 * posts WM_QUIT to it.
 */
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
namespace Cyrivan.Bili
{
    public class Native
    {
        const string NativeLibraryName = "bilisdk.dll";
        const string windowClassName = "Qt5QWindowIcon";
        private const uint WM_QUIT = 0x0012; //退出消息

        [DllImport(NativeLibraryName, EntryPoint = "init", CharSet = CharSet.Unicode)]
        public static extern bool Init(System.IntPtr config);
        [DllImport(NativeLibraryName, EntryPoint = "showDialog", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern bool ShowDialog(System.IntPtr parent);
        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        extern static System.IntPtr GetForegroundWindow();

        /// <summary>
        /// Cdecl must match how the native side calls back, and because the attribute sets no
        /// CharSet the string argument is marshalled as an ANSI C string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void MsgCallBack(int type, string memory);
        [DllImport(NativeLibraryName, EntryPoint = "onMsg", CharSet = CharSet.Unicode)]
        public static extern int RegisterMsgCallback(MsgCallBack pfun);

        /// <summary>
        /// win10的unity程序为窗口化运行后，收不到窗口关闭消息
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool PostMessage(System.IntPtr hWnd, uint Msg, int wParam, int lParam);//发送消息函数
        /// <summary>
        /// 查找窗口
        /// </summary>
        [DllImport("user32.dll")]
        private static extern System.IntPtr FindWindow(string lpClassName, string lpWindowName);//查找窗体函数
        [DllImport("user32.dll", SetLastError = true)]
        private static extern System.IntPtr FindWindowEx(System.IntPtr hwndParent, System.IntPtr hwndChildAfter, string lpszClass, string lpszWindow);
        [DllImport("user32.dll")]
        private static extern int GetClassName(System.IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);
        public static bool ShowLoginWindow()
        {
            // GetForegroundWindow can return zero, and that value is passed on unchanged as the
            // dialog's parent.
            return ShowDialog(GetForegroundWindow());
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        public static bool CloseWindow()
        {
            try
            {
                StringBuilder sb = new StringBuilder(256);
                //       WINNT系统中，若FindWindow的第一个参数为NULL,表示搜索标题为lpWindowName。
                string windowName = Application.productName;
                System.IntPtr hWndChild = FindWindow(null, windowName);
                // At most five windows with the matching title are checked: if the first match has
                // another class, FindWindowEx returns the next match after it, and so on until a
                // class matches, no window is left, or five have been tried.
                int count = 5;
                bool find = false;
                while (count > 0 && hWndChild != System.IntPtr.Zero)
                {
                    --count;
                    // Each call replaces the contents of sb, so the comparison below sees only the
                    // current window's class.
                    GetClassName(hWndChild, sb, sb.Capacity);
                    if (sb.ToString() == windowClassName)
                    {
                        find = true;
                        break;
                    }
                    hWndChild = FindWindowEx(System.IntPtr.Zero, hWndChild, null, windowName);
                }

                if (find && hWndChild != System.IntPtr.Zero)
                {
                    // True only means a matching window was found and the message was queued;
                    // PostMessage's own result is not checked.
                    PostMessage(hWndChild, WM_QUIT, 0, 0);
                    return true;
                }
            }
            catch (System.Exception e)
            {
                // Any exception from the lookup is logged, and the method then returns false.
                Debug.LogException(e);
            }
            return false;
        }
    }
}
