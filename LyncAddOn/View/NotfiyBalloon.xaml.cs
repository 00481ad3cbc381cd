using LyncAddOn.Helper;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.ComponentModel;
using System.Windows.Forms;
using LyncAddOn;

namespace LyncAddOn.View
{
    /// <summary>
    /// NotfiyBalloon.xaml 的交互逻辑
    /// </summary>
    public partial class NotfiyBalloon : Window
    {
        public event EventHandler TipClicked;

        System.Windows.Forms.Timer _hideTimer = new System.Windows.Forms.Timer();

        public NotfiyBalloon()
        {
            InitializeComponent();
            this.Title = "NotifyBalloon Window";
            _hideTimer.Tick += _hideTimer_Tick;
            this.SizeChanged += NotfiyBalloon_SizeChanged;
        }

        /// <summary>
        /// Keeps the balloon pinned 2 pixels inside the bottom-right corner of the work area
        /// whenever its size changes, e.g. a taller text moves it up.
        /// </summary>
        void NotfiyBalloon_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Left = SystemParameters.WorkArea.Right - e.NewSize.Width - 2;
            this.Top = SystemParameters.WorkArea.Bottom - e.NewSize.Height - 2;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Get this window's handle
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            if (hwnd == IntPtr.Zero)
                return;

            // Set my window's style to ToolWindow so it doesn't appear in the ALT+TAB dialog
            int windowStyle = Win32Helper.GetWindowLong(hwnd, Win32Helper.GWL_EXSTYLE);
            windowStyle |= Win32Helper.WS_EX_TOOLWINDOW;
            Win32Helper.SetWindowLong(hwnd, Win32Helper.GWL_EXSTYLE, windowStyle);
        }

        void _hideTimer_Tick(object sender, EventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Hidden;
            _hideTimer.Stop();
        }

        /// <summary>
        /// Showing an error also closes the splash window and stops the login timeout so the
        /// timeout does not fire while the message is up.
        /// </summary>
        public void ShowBalloonTip(int stayTime = 0)
        {            
            // Close progress window and show notify balloon.
            Logging.LogMgr.LogMessage("Show the error message Balloon and close the progress bar.");
            App.CloseSplashWindow();

            // Stop count out.
            ViewManager.Instance.GetContentSession().TriggerCountingLoginTimeOut(false);
            Logging.LogMgr.LogMessage("Stop counting Login time out for error message show.");
            this.Visibility = System.Windows.Visibility.Visible;
            // Auto-hide applies only to times over 100 ms; 0 or smaller leaves the balloon up
            // until closed or clicked, so an earlier message's hide is stopped first.
            _hideTimer.Stop();
            if (stayTime > 100)
            {
                _hideTimer.Interval = stayTime;
                _hideTimer.Start();
            }
        }

        public void ShowBalloonTip(string strTip, int stayTime = 0)
        {
            TipTxt.Text = strTip;

            ShowBalloonTip(stayTime);
        }

        public void HideBalloonTip()
        {
            _hideTimer_Tick(null, null);
        }

        /// <summary>
        /// Closing only hides the window, so the same instance can be shown again; it is never
        /// destroyed through Close.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Hidden;
            e.Cancel = true;
        }

        private void TipTxt_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (TipClicked != null)
            {
                // Handlers are called one by one with the balloon as sender; the balloon hides
                // only when at least one handler is attached.
                foreach (var handle in TipClicked.GetInvocationList())
                    handle.DynamicInvoke(this, null);

                this.Visibility = System.Windows.Visibility.Hidden;
                _hideTimer.Stop();
            }
        }

        private void border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Hidden;
        }
    }
}
