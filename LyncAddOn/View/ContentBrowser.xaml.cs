/*
 * A single window, created on first use, hosts content through a view model and turns itself into
 * a child window without a system menu once loaded. It also runs a timed hint over the full-screen
 * button. A one-shot timer drives the hint in two phases: after a short delay it opens the
 * tooltip, and after a longer interval it closes it. Showing the hint restarts this cycle, while
 * clicking the button or hiding it cancels the cycle. Key presses in the host are swallowed.
 */
using System;
using System.Drawing;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using LyncAddOn.Helper;
using LyncAddOn.ViewModel;
using Action = System.Action;
using MessageBox = System.Windows.MessageBox;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace LyncAddOn.View
{
    /// <summary>
    /// Interaction logic for ContentBrowser.xaml
    /// </summary>
    public partial class ContentBrowser
    {
        /// <summary>
        /// Created by the Instance getter on first access and returned on every later access.
        /// </summary>
        private static ContentBrowser _instance;
        public static ContentBrowser Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ContentBrowser();
                return _instance;
            }
        }

        private readonly System.Timers.Timer _tooltipTimer = new System.Timers.Timer();
        private readonly int _tooltipDuration = 5000;
        private readonly int _tooltipFirstShowDelay = 500;

        /// <summary>
        /// False while waiting to open the hint, true while it is open and waiting to close;
        /// selects the branch taken in the Elapsed handler.
        /// </summary>
        private bool _tooltipProgramShow = false;

        private ContentBrowser()
        {
            var viewModel = new ContentViewModel();
            DataContext = viewModel;

            InitializeComponent();            
            // Hoster exists only after InitializeComponent, so the client is handed to the view
            // model afterwards.
            viewModel.Client = Hoster;            

            _tooltipTimer.Interval = _tooltipFirstShowDelay;
            _tooltipTimer.Elapsed += _tooltipTimer_Elapsed;
            // With AutoReset off, each start gives one elapse; setting Interval after that elapse
            // arms the timer again, which schedules the closing phase.
            _tooltipTimer.AutoReset = false;
        }

        void _tooltipTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // First elapse, 500 ms after start, opens the hint and switches to 5000 ms; the next
            // elapse closes it.
            if (_tooltipProgramShow == false)
            {
                // Elapsed runs on a thread-pool thread, so tooltip changes are marshalled to the
                // UI dispatcher.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    FullScreenToolTip.PlacementTarget = BtnFullScreenMode;
                    FullScreenToolTip.IsOpen = true;
                }));
                _tooltipTimer.Interval = _tooltipDuration;
                _tooltipProgramShow = true;
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    FullScreenToolTip.PlacementTarget = BtnFullScreenMode;
                    FullScreenToolTip.IsOpen = false;
                }));
                
                _tooltipProgramShow = false;
                _tooltipTimer.Stop();
            }
        }

        /// <summary>
        /// Closes any open hint and resets the phase so the cycle begins again with the 500 ms
        /// delay.
        /// </summary>
        public void ShowFullScreenToolTip()
        {
            FullScreenToolTip.IsOpen = false;
            _tooltipProgramShow = false;
            _tooltipTimer.Interval = _tooltipFirstShowDelay;
            _tooltipTimer.Start();
        }

        public void HideFullScreenToolTip()
        {
            FullScreenToolTip.IsOpen = false;
            _tooltipTimer.Enabled = false;
            // The hint is closed, so the next elapse must open it again.
            _tooltipProgramShow = false;
        }

        private void BtnFullScreenMode_Click(object sender, RoutedEventArgs e)
        {
            HideFullScreenToolTip();
        }

        private void Hoster_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Marking every key event handled stops it from routing further.
            e.Handled = true;           
        }   

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Get the window handle
            var hwnd = new WindowInteropHelper(this).Handle;

            // Remove the system menu and turn the window into a child window
            int style = Win32Helper.GetWindowLong(hwnd, (int)Win32Helper.GetWindowLongFields.GWL_STYLE);
            style &= ~(int)Win32Helper.WindowStyles.WS_SYSMENU;
            style |= (int)Win32Helper.WindowStyles.WS_CHILD;
            Win32Helper.SetWindowLong(hwnd, (int)Win32Helper.GetWindowLongFields.GWL_STYLE, style);

            ((ContentViewModel)DataContext).WindowLoaded.Execute(new Tuple<object, EventArgs>(this, e));
        }                    
    }
}
