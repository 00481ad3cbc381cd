/*
 * Shows a top bar window while content is being sent and hides it otherwise, as a lazily created
 * singleton that shares the content browser's data context. The singleton subscribes to the view
 * model's PropertyChanged and toggles its own visibility. Each visibility change starts or stops a
 * one-second timer, which reasserts the window's z-order through WndHandle and, when the bar is
 * not pinned, sets MouseInside from the cursor position. Dragging the move image slides the inner
 * bar sideways under mouse capture. Closing is cancelled, so the single instance is only ever
 * hidden and reused.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Timers;
using System.Windows.Interop;
using LyncAddOn.Helper;
using System.Windows;

using Logging;
using LyncAddOn.Manager;
using LyncAddOn.ViewModel;

namespace LyncAddOn.View
{
    /// <summary>
    /// ShareBar.xaml 的交互逻辑
    /// </summary>
    public partial class ShareBar : Window, INotifyPropertyChanged
    {
        #region 字段定义
        /// <summary>
        /// Holds the one instance created by Instance; _locker guards its creation.
        /// </summary>
        private static ShareBar _instance;
        private static object _locker = new object();

        /// <summary>
        /// Refilled by GetCursorPos on every timer tick.
        /// </summary>
        private POINT _cursorLocation;

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread.
        /// </summary>
        private Timer _topmostTimer = new Timer(1000);
        #endregion

        #region 属性定义
        /// <summary>
        /// 获取窗体句柄
        /// </summary>
        public static IntPtr WndHandle = IntPtr.Zero;
        #endregion

        #region 构造函数
        public ShareBar()
        {
            InitializeComponent();
            // Only wired here; the timer is started and stopped by visibility changes.
            _topmostTimer.Elapsed += _topmostTimer_Elapsed;
        }
        #endregion

        #region 单例

        public static ShareBar Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_locker)
                    {
                        // The second check inside the lock stops two threads that both saw null
                        // from each creating an instance.
                        if (_instance == null)
                        {
                            _instance = new ShareBar
                            {
                                DataContext = ContentBrowser.Instance.DataContext
                            };

                            ContentViewModel contentVM = _instance.DataContext as ContentViewModel;
                            if (contentVM != null)
                            {
                                // Runs once, when the instance is created, so the static handler
                                // is attached only once.
                                contentVM.PropertyChanged += contentVM_PropertyChanged;
                            }

                            LogMgr.LogMessage("Create share top bar instance.");
                        }
                    }
                }

                return _instance;
            }
        }

        static void contentVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSendingContent")
            {
                var contentVM = sender as ContentViewModel;
                if (contentVM == null) return;

                if (contentVM.IsSendingContent)
                {
                    if (!Instance.IsVisible)
                    {
                        Instance.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    // Hidden rather than closed, which keeps the window and its handle for the
                    // next share.
                    Instance.Visibility = Visibility.Hidden;
                }
            }
        }
        #endregion

        #region 重写窗体关闭事件

        /// <summary>
        /// 窗体关闭
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling keeps the singleton alive; a closed window could not be shown again
            // through Instance.
            e.Cancel = true;
        }

        #endregion
        #region ViewModel Property
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private bool _moveImagePressed;
        public bool MoveImagePressed
        {
            get { return _moveImagePressed; }
            // Raises a change on every assignment, even when the value is unchanged, unlike
            // MouseInside.
            set { _moveImagePressed = value; OnPropertyChanged("MoveImagePressed"); }
        }

        private bool _mouseInside;
        public bool MouseInside
        {
            get { return _mouseInside; }
            set
            {
                if (_mouseInside != value)
                {
                    _mouseInside = value; OnPropertyChanged("MouseInside");
                }
            }
        }
        #endregion

        #region 窗体事件

        #region 窗体定时器

        #region 窗体置顶

        /// <summary>
        /// 定时将窗体置顶
        /// </summary>
        private void _topmostTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Uses the handle stored by Window_Loaded, so it relies on the window having loaded
            // before the timer runs.
            Win32Helper.SetWindowPos(WndHandle, -1, 0, 0, 0, 0, 67);

            // When pinned, MouseInside keeps its last value, which is true right after the bar is
            // shown.
            if (!LyncClientManager.Instance.ClientModel.IsPinShareTopBar)
            {
                bool result = Win32Helper.GetCursorPos(out _cursorLocation);
                // If GetCursorPos fails, MouseInside is left unchanged for this tick.
                if (result)
                {
                    // Check whether the cursor is at the top edge of a screen
                    bool isInScreen = false;
                    foreach (var screen in System.Windows.Forms.Screen.AllScreens)
                    {
                        // Needs an exact match with the top row of a screen's bounds, where the
                        // bar is placed, even with the taskbar docked at the top.
                        if (screen.Bounds.Top == _cursorLocation.Y)
                        {
                            isInScreen = true;
                            break;
                        }
                    }

                    // With screens whose tops are 0 and -1080, a cursor at Y 0 or Y -1080 gives
                    // true, and a cursor at Y 1 gives false.
                    MouseInside = isInScreen;
                }
            }
        }
        #endregion
        #endregion

        #region 窗体鼠标事件
        private void SharingBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Each time the bar appears it starts in the inside state until an unpinned tick
                // reevaluates the cursor.
                MouseInside = true;

                if (!_topmostTimer.Enabled)
                {
                    _topmostTimer.Start();
                }
            }
            else
            {
                if (_topmostTimer.Enabled)
                {
                    _topmostTimer.Stop();
                }

                // Releases capture if the bar is hidden in the middle of a drag.
                if (IsMouseCaptured)
                {
                    ReleaseMouseCapture();
                }
            }
        }

        /// <summary>
        /// 窗体加载
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The handle exists only once the window is loaded, so it is stored here for the
            // timer's SetWindowPos call.
            WndHandle = new WindowInteropHelper(this).Handle;

            var exStyle = Win32Helper.GetWindowLong(WndHandle, Win32Helper.GWL_EXSTYLE);
            // Adds the tool window style, which keeps the bar out of the taskbar and the Alt+Tab
            // list.
            exStyle = exStyle | Win32Helper.WS_EX_TOOLWINDOW;
            Win32Helper.SetWindowLong(WndHandle, Win32Helper.GWL_EXSTYLE, exStyle);
        }
        #endregion

        #region 窗体拖动事件

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MoveImagePressed = true;
            // Capture keeps MouseMove and button-up events going to this window when the cursor
            // leaves the image.
            CaptureMouse();
        }

        private void WndShareTopBar_MouseMove(object sender, MouseEventArgs e)
        {
            //移动窗体
            if (MoveImagePressed && e.LeftButton == MouseButtonState.Pressed)
            {
                Point relativePoint = e.GetPosition(ImgMove);

                // Example: with a margin of 100 and the cursor 10 units into the image, left
                // becomes 106.5.
                double left = SharingBar.Margin.Left + relativePoint.X - 3.5;

                if (left < 0)
                    left = 0;

                // Clamps the bar inside the window: a 1000-wide window with a 600-wide bar caps
                // left at 400.
                if (left > this.ActualWidth - SharingBar.ActualWidth)
                    left = this.ActualWidth - SharingBar.ActualWidth;

                SharingBar.Margin = new Thickness(left, SharingBar.Margin.Top, SharingBar.Margin.Right, SharingBar.Margin.Bottom);
            }
        }

        private void WndShareTopBar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MoveImagePressed = false;
            ReleaseMouseCapture();
        }

        #endregion

        private void WndShareTopBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Sizes the bar to 60% of the window and centres it. A width of 1000 gives 600 with a
            // left margin of 200, which also discards any earlier drag offset.
            SharingBar.Width = WndShareTopBar.Width * 6 / 10;

            var margin = SharingBar.Margin;
            margin.Left = (WndShareTopBar.Width - SharingBar.Width) / 2;
            SharingBar.Margin = margin;
        }
        #endregion
    }
}
