using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Logging;

namespace LyncAddOn.Helper
{
    public class DialPadHelper13
    {
        public static readonly DialPadHelper13 Instance = new DialPadHelper13();

        private DialPadHelper13() { }

        static WinEventListener listener = new WinEventListener();

        public event Action<string, IntPtr> OnDialKeyChanged
        {
            add { listener.OnKeyChanged += value; }
            remove { listener.OnKeyChanged -= value; }
        }

        public void StartHookDial(IntPtr hwndLyncMain)
        {
            uint processId = 0;
            uint threadId = Win32Helper.GetWindowThreadProcessId(hwndLyncMain, out processId);
            if (threadId == 0)
            {
                return;
            }

            listener.ProcessId = processId;
            listener.ThreadId = threadId;
            Application.Current.Dispatcher.BeginInvoke(new Action(() => { listener.Enabled = true; }));
        }

        public void StopHookDial(IntPtr hwndLyncMain)
        {
            if (listener.Enabled)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { listener.Enabled = false; }));
            }
        }

        class WinEventListener
        {
            const uint EVENT_OBJECT_STATECHANGE = 0x800A;
            const uint EVENT_OBJECT_VALUECHANGE = 0x800E;
            const uint WINEVENT_OUTOFCONTEXT = 0;
            const uint WINEVENT_SKIPOWNPROCESS = 2;
            const uint STATE_SYSTEM_FOCUSED = 0x00000004;
            const uint STATE_SYSTEM_PRESSED = 0x00000008;
            const uint STATE_SYSTEM_UNAVAILABLE = 0x00000001;

            public uint ProcessId = 0;
            public uint ThreadId = 0;

            public event Action<string, IntPtr> OnMessageChanged;
            public event Action<string, IntPtr> OnKeyChanged;

            private bool _enabled = false;
            public bool Enabled
            {
                get { return _enabled; }
                set
                {
                    _enabled = value;
                    UpdateListener();
                }
            }

            private IntPtr _hWinhook = IntPtr.Zero;


            WinEventDelegate _internalDelegate;

            public WinEventListener()
            {
                _internalDelegate = new WinEventDelegate(InternalCallback);
                _gch = GCHandle.Alloc(_internalDelegate);
            }

            GCHandle _gch;
            ~WinEventListener()
            {
                if (_gch.IsAllocated)
                {
                    _gch.Free();
                }
            }


            [DllImport("user32.dll")]
            static extern IntPtr SetWinEventHook(uint eventMin, uint eventMax, IntPtr hmodWinEventProc, WinEventDelegate lpfnWinEventProc, uint idProcess, uint idThread, uint dwFlags);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            static extern bool UnhookWinEvent(IntPtr hWinEventHook);

            delegate void WinEventDelegate(
                IntPtr hWinEventHook, uint eventType,
                IntPtr hwnd, uint idObject, uint idChild,
                uint dwEventThread, uint dwmsEventTime);
            [DllImport("oleacc.dll")]
            [PreserveSig]
            static extern uint AccessibleObjectFromEvent(
                IntPtr hwnd, uint dwObjectID, uint dwChildID,
                out Accessibility.IAccessible ppacc,
                [MarshalAs(UnmanagedType.Struct)] out object pvarChild);

            private void UpdateListener()
            {
                if (_hWinhook != IntPtr.Zero)
                {
                    UnhookWinEvent(_hWinhook);
                    _hWinhook = IntPtr.Zero;
                }

                if (_enabled)
                {
                    _hWinhook = SetWinEventHook(EVENT_OBJECT_VALUECHANGE, EVENT_OBJECT_VALUECHANGE, IntPtr.Zero, _internalDelegate,
                        ProcessId, ThreadId, WINEVENT_SKIPOWNPROCESS);
                }
            }

            IntPtr _lastEditBoxHwnd = IntPtr.Zero;
            IntPtr _lastIdentifyHwnd = IntPtr.Zero;

            private bool IsInterestedEditBoxWnd(IntPtr hwnd)
            {
                var className = Win32Helper.GetClassName(hwnd);
                if (className != "RICHEDIT60W")
                    return false;

                if (_lastEditBoxHwnd == hwnd)
                    return true;

                var parent1 = Win32Helper.GetParent(hwnd);
                if (parent1 == IntPtr.Zero)
                    return false;
                var parent2 = Win32Helper.GetParent(parent1);
                if (parent2 == IntPtr.Zero)
                    return false;
                var parent3 = Win32Helper.GetParent(parent2);
                if (parent3 == IntPtr.Zero)
                    return false;
                var parent4 = Win32Helper.GetParent(parent3);
                if (parent4 == IntPtr.Zero)
                    return false;
                var parent5 = Win32Helper.GetParent(parent4);
                if (parent5 == IntPtr.Zero)
                    return false;
                var parent6 = Win32Helper.GetParent(parent5);
                if (parent6 == IntPtr.Zero)
                    return false;

                if (Win32Helper.GetClassName(parent1) != "NetUICtrlNotifySink")
                    return false;
                if (Win32Helper.GetClassName(parent2) != "NetUIHWND")
                    return false;
                if (Win32Helper.GetClassName(parent3) != "NUIPane")
                    return false;
                if (Win32Helper.GetClassName(parent4) != "MsoWorkPane")
                    return false;
                if (Win32Helper.GetClassName(parent5) != "MsoCommandBar")
                    return false;
                if (!Win32Helper.GetClassName(parent6).StartsWith("HwndWrapper[LyncAddOn"))
                    return false;

                _lastEditBoxHwnd = hwnd;
                _lastIdentifyHwnd = parent6;

                return true;
            }

            private void InternalCallback(
                IntPtr hWinEventHook, uint eventType,
                IntPtr hwnd, uint idObject, uint idChild,
                uint dwEventThread, uint dwmsEventTime)
            {
                if (hWinEventHook != _hWinhook || hwnd == IntPtr.Zero)
                    return;

                if (!IsInterestedEditBoxWnd(hwnd))
                    return;

                try
                {
                    Accessibility.IAccessible acc;
                    object child;
                    uint retVal = AccessibleObjectFromEvent(hwnd, idObject, idChild, out acc, out child);

                    if (retVal != 0)
                        return;

                    string name = acc[0];
                    int state = (int)acc.get_accState(0);
                    string value = acc.get_accValue(0);

                    if ((state & STATE_SYSTEM_UNAVAILABLE) == STATE_SYSTEM_UNAVAILABLE)
                        return;

                    if (name.Length > 0)
                    {
                        if (value.Length > 0) 
                        {
                            char key = value[value.Length - 1];
                            if (!Char.IsDigit(key) && key != '*' && key != '#')
                                return;
                        }
                        NotifyDialKey(value);
                    }
                }
                catch (Exception ex)
                {

                    LogMgr.LogMessage("Dial Pad not valid now.");
                }
            }

            string _lastMessage = "";
            private void NotifyDialKey(string value)
            {
                if (value != null)
                    value = value.Trim();

                if (value.Length > 0 && value.Length > _lastMessage.Length)
                {
                    var str = value.Substring(_lastMessage.Length);
                     LogMgr.LogMessage(string.Format("last: {0}, value: {1}, Diff: {2}", _lastMessage, value, str));
                    if (OnKeyChanged != null)
                    {
                        foreach (Action<string, IntPtr> method in OnKeyChanged.GetInvocationList())
                        {
                            method(str, _lastIdentifyHwnd);
                        }
                    }
                }
                _lastMessage = value;
            }
        }
    }
}
