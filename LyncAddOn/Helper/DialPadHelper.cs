using System;
using System.Windows.Automation;

using Logging;

namespace LyncAddOn.Helper
{
    /// <summary>
    /// Reports the keys pressed on the 2010 client's dial pad: a popup window of the client
    /// whose dial pad panel holds one button per key. The popup is found when it opens, and the
    /// panel's buttons are watched for being invoked.
    /// </summary>
    public class DialPadHelper
    {
        public static readonly DialPadHelper Instance = new DialPadHelper();

        private DialPadHelper() { }

        public event Action<string, IntPtr> OnDialKeyChanged;

        private int _lyncProcessId;
        private string _dialPadTitle;
        private string _dialPadPanelName;
        private string _closeButtonName;
        private string _messageButtonName;
        private IntPtr _dialPadHwnd = IntPtr.Zero;
        private AutomationElement _dialPadPanel;
        private AutomationEventHandler _windowOpenedHandler;
        private AutomationEventHandler _keyInvokedHandler;

        public void StartHookDial(IntPtr hwndLyncMain)
        {
            uint processId = 0;
            uint threadId = Win32Helper.GetWindowThreadProcessId(hwndLyncMain, out processId);
            if (threadId == 0)
            {
                return;
            }

            StopHookDial(hwndLyncMain);
            _lyncProcessId = (int)processId;
            // The client's names are looked up here, on the UI thread, since the automation
            // events arrive on other threads.
            _dialPadTitle = ResourceStringUtil.GetLyncResString(LyncResID.LYNC2010_DIALPAD_WNDTITLE);
            _dialPadPanelName = ResourceStringUtil.GetLyncResString(LyncResID.LYNC2010_DIALPAD_PANEL);
            _closeButtonName = ResourceStringUtil.GetLyncResString(LyncResID.LYNC2010_DIALPAD_CLOSE);
            _messageButtonName = ResourceStringUtil.GetLyncResString(LyncResID.LYNC2010_DIALPAD_MESSAGE);

            _windowOpenedHandler = new AutomationEventHandler(OnWindowOpened);
            Automation.AddAutomationEventHandler(WindowPattern.WindowOpenedEvent, AutomationElement.RootElement,
                TreeScope.Children, _windowOpenedHandler);
        }

        public void StopHookDial(IntPtr hwndLyncMain)
        {
            if (_windowOpenedHandler != null)
            {
                Automation.RemoveAutomationEventHandler(WindowPattern.WindowOpenedEvent, AutomationElement.RootElement, _windowOpenedHandler);
                _windowOpenedHandler = null;
            }
            StopWatchingDialPad();
        }

        private void StopWatchingDialPad()
        {
            if (_keyInvokedHandler != null)
            {
                Automation.RemoveAutomationEventHandler(InvokePattern.InvokedEvent, _dialPadPanel, _keyInvokedHandler);
                _keyInvokedHandler = null;
                _dialPadPanel = null;
            }
        }

        private void OnWindowOpened(object sender, AutomationEventArgs e)
        {
            try
            {
                AutomationElement window = sender as AutomationElement;
                if (window == null || window.Current.ProcessId != _lyncProcessId || window.Current.Name != _dialPadTitle)
                    return;

                AutomationElement panel = window.FindFirst(TreeScope.Descendants,
                    new PropertyCondition(AutomationElement.NameProperty, _dialPadPanelName));
                if (panel == null)
                    return;

                StopWatchingDialPad();
                _dialPadPanel = panel;
                _dialPadHwnd = new IntPtr(window.Current.NativeWindowHandle);
                _keyInvokedHandler = new AutomationEventHandler(OnKeyInvoked);
                Automation.AddAutomationEventHandler(InvokePattern.InvokedEvent, panel, TreeScope.Descendants, _keyInvokedHandler);
                LogMgr.LogMessage("Watching the dial pad of the 2010 client.");
            }
            catch (ElementNotAvailableException)
            {
                LogMgr.LogMessage("Dial Pad not valid now.");
            }
        }

        /// <summary>
        /// A key button's name starts with its key: a digit, '*' or '#'.
        /// </summary>
        private void OnKeyInvoked(object sender, AutomationEventArgs e)
        {
            try
            {
                AutomationElement button = sender as AutomationElement;
                string name = button == null ? null : button.Current.Name;
                if (string.IsNullOrEmpty(name) || name == _closeButtonName || name == _messageButtonName)
                    return;

                char key = name[0];
                if (!Char.IsDigit(key) && key != '*' && key != '#')
                    return;

                Action<string, IntPtr> handler = OnDialKeyChanged;
                if (handler != null)
                    handler(key.ToString(), _dialPadHwnd);
            }
            catch (ElementNotAvailableException)
            {
                LogMgr.LogMessage("Dial Pad not valid now.");
            }
        }
    }
}
