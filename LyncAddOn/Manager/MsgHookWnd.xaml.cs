using LyncAddOn.Constant;
using LyncAddOn.Helper;
using Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using WinPoint = System.Drawing.Point;
using System.Timers;


namespace LyncAddOn.Manager
{
    /// <summary>
    /// MsgHookWnd.xaml 的交互逻辑
    /// </summary>
    public partial class MsgHookWnd : Window
    {
        /// <summary>
        /// Window message names shared with the hook inside the client; both sides must pass the
        /// same string to RegisterWindowMessage to get the same message id.
        /// </summary>
        const string MSG_LYNC_TO_PLUGIN_MOUSEPOS = "LyncToPluginMsgMousePos";
        const string MSG_LYNC_TO_PLUGIN = "LyncToPluginMsg";
        const string MSG_PLUGIN_TO_LYNC = "PluginToLyncMsg";


        static IntPtr _hWndMain = IntPtr.Zero;
        static IntPtr _hWndLyncMainWnd = IntPtr.Zero;
        static bool _isHooked = false;
        static Timer _msgPostTimer = new Timer(3000);
        static HashSet<IntPtr> _hookedIMWindows = new HashSet<IntPtr>();

        /// <summary>
        /// Zero until Window_Loaded registers the messages, so MsgHookProc matches nothing from the
        /// client before the window has loaded.
        /// </summary>
        static int g_iMsgLyncToPluginMousePos = 0;
        static int g_iMsgLyncToPlugin = 0;
        static int g_iMsgPluginToLync = 0;

        public event Action<IntPtr, ShareType> OnShareCommand;

        [DllImport("ShareHook.dll")]
        private static extern bool InstallHook(IntPtr hwnd);

        [DllImport("ShareHook.dll")]
        private static extern bool UnHook();

        public MsgHookWnd()
        {
            InitializeComponent();
            this.Title = "LyncAddonMainMsgWnd";
        }

        #region Initialized
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow = this;

            // The handle exists only once the window is loaded, which is why hooking and message
            // registration happen here and not in the constructor.
            _hWndMain = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(_hWndMain).AddHook(MsgHookProc);

            g_iMsgLyncToPluginMousePos =
                Win32Helper.RegisterWindowMessage(MSG_LYNC_TO_PLUGIN_MOUSEPOS);
            g_iMsgLyncToPlugin =
                Win32Helper.RegisterWindowMessage(MSG_LYNC_TO_PLUGIN);
            g_iMsgPluginToLync = 
                Win32Helper.RegisterWindowMessage(MSG_PLUGIN_TO_LYNC);


            // Set my window's style to ToolWindow so it doesn't appear in the ALT+TAB dialog
            int windowStyle = Win32Helper.GetWindowLong(_hWndMain, Win32Helper.GWL_EXSTYLE);
            windowStyle |= Win32Helper.WS_EX_TOOLWINDOW;
            Win32Helper.SetWindowLong(_hWndMain, Win32Helper.GWL_EXSTYLE, windowStyle);

            // Subscribed here but only started by HookLync; it keeps posting code 5 with our
            // handle every 3 seconds until the first message arrives from the client.
            _msgPostTimer.Elapsed += _msgPostTimer_Elapsed;
        }

        private void _msgPostTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Skips the post before HookLync has supplied the client window, or after OnClosing
            // has cleared our handle.
            if (_hWndLyncMainWnd == IntPtr.Zero ||
                _hWndMain == IntPtr.Zero)
                return;

            Win32Helper.PostMessage(_hWndLyncMainWnd, g_iMsgPluginToLync, (int)_hWndMain, 5);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Unhook before removing the message hook, so the client stops sending while this
            // window can still receive.
            UnHookLync();

            if (_hWndMain != IntPtr.Zero)
            {
                HwndSource.FromHwnd(_hWndMain).RemoveHook(MsgHookProc);
                _hWndMain = IntPtr.Zero;
            }

            base.OnClosing(e);
        }

        private IntPtr MsgHookProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {

            if (msg == g_iMsgLyncToPlugin)
            {
                // Any message from the client shows it knows our handle, so the periodic
                // announcement stops.
                _msgPostTimer.Stop();

                // wParam carries the target window handle and lParam the share type as an integer;
                // a value outside the enum still casts and is passed on unchecked.
                ShareType type = (ShareType)((int)lParam);
                LogMgr.LogMessage("Receive Command from lync menu: " + 
                    wParam.ToString("x") +" -- " + type.ToString(), LogLevel.Debug);

                if (OnShareCommand != null)
                    OnShareCommand(wParam, type);
                
            }
            else if (msg == g_iMsgLyncToPluginMousePos)
            {
                _msgPostTimer.Stop();

                LogMgr.LogMessage("Lync WM_LBUTTONDOWN Message received.");

                // lParam packs the click point in screen coordinates, which the WinPoint(int)
                // constructor unpacks, x in the low word and y in the high word.
                string strName = GetPointAccObjName((int)lParam);
                LogMgr.LogMessage("Lync Click obj Name: " + strName);

                if (!string.IsNullOrEmpty(strName))
                {
                    ShareType type = ResourceStringUtil.ElementStringToShareType(strName);
                    LogMgr.LogMessage("String to ShareType : " + type.ToString());

                    // The hook reports the clicked child window; the event is raised with its
                    // parent, and is dropped if there is none.
                    IntPtr hwnd = Win32Helper.GetParent(wParam);

                    if (OnShareCommand != null && (hwnd != IntPtr.Zero))
                        OnShareCommand(hwnd, type);
                }
            }

            return IntPtr.Zero;
        }
        #endregion Initialized

        /// <summary>
        /// Returns true whenever the handle is non-zero, even if InstallHook fails; the result is
        /// only logged.
        /// </summary>
        public static bool HookLync(IntPtr hWndLyncMainWnd)
        {
            if (hWndLyncMainWnd == IntPtr.Zero)
            {
                LogMgr.LogMessage("Lync main window handle is empty !", LogLevel.Error);
                return false;
            }

            _hWndLyncMainWnd = hWndLyncMainWnd;
            /* Hook lync with shareHook.dll*/
            bool bOk = InstallHook(hWndLyncMainWnd);
            LogMgr.LogMessage(string.Format("Install hook to lync '{0}', hwnd: {1:x} !", bOk, _hWndMain));


            if (App.IsLync2013Mode)
            {
                DialPadHelper13.Instance.StartHookDial(_hWndLyncMainWnd);
            }
            else
            {
                DialPadHelper.Instance.StartHookDial(_hWndLyncMainWnd);
            }

            _msgPostTimer.Start();
            _isHooked = true;

            return true;
        }

        /// <summary>
        /// Does nothing unless HookLync succeeded, so calling it twice or before hooking is
        /// harmless.
        /// </summary>
        public static void UnHookLync()
        {
            if (!_isHooked)
                return;

            _msgPostTimer.Stop();

            if (App.IsLync2013Mode)
            {
                DialPadHelper13.Instance.StopHookDial(_hWndLyncMainWnd);
            }
            else
            {
                DialPadHelper.Instance.StopHookDial(_hWndLyncMainWnd);
            }

            UnHook();
            LogMgr.LogMessage("Uninstall hook to lync!");

            _isHooked = false;
        }

        /// <summary>
        /// Code 1 registers a conversation window with the client, code 2 unregisters it, codes 3
        /// and 4 start and stop a call; a zero handle is ignored.
        /// </summary>
        public static void RegisterConversationHwnd(IntPtr hwndConversation)
        {
            if (hwndConversation == IntPtr.Zero)
                return;

            Win32Helper.PostMessage(
                _hWndLyncMainWnd, g_iMsgPluginToLync, (int)hwndConversation, 1);
            _hookedIMWindows.Add(hwndConversation);
        }

        public static void UnRegisterConversationHwnd(IntPtr hwndConversation)
        {
            if (hwndConversation == IntPtr.Zero)
                return;

            Win32Helper.PostMessage(
                _hWndLyncMainWnd, g_iMsgPluginToLync, (int)hwndConversation, 2);
            _hookedIMWindows.Remove(hwndConversation);
        }

        public static void StartConversCall(IntPtr hwndConversation)
        {
            if (hwndConversation == IntPtr.Zero)
                return;

            Win32Helper.PostMessage(
                _hWndLyncMainWnd, g_iMsgPluginToLync, (int)hwndConversation, 3);
        }

        public static void StopConversCall(IntPtr hwndConversation)
        {
            if (hwndConversation == IntPtr.Zero)
                return;

            Win32Helper.PostMessage(
                _hWndLyncMainWnd, g_iMsgPluginToLync, (int)hwndConversation, 4);
        }

        #region Accessible object

        string GetPointAccObjName(int dwPoint)
        {
            // Unpacks the point packed by the client; an empty string is returned when no
            // accessible object is under it.
            POINT pt = (POINT)(new WinPoint(dwPoint));
            string strName = "";

            /* Get accessible object via point */
            object result;
            Accessibility.IAccessible accObj;

            int hr = Win32Helper.AccessibleObjectFromPoint(pt, out accObj, out result);

            if (hr == Win32Helper.S_OK)
            {
                // The child id returned with the object names the element under the point; 0
                // (CHILDID_SELF) stands for the object itself.
                strName = accObj[result];
            }

            return strName;
        }
        #endregion

    }
}
