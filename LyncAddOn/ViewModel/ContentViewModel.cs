/*
 * Hosts the server web page in a WebBrowser and relays between that page and the desktop add-on.
 * It navigates to the provisioned server address and treats the load as good only when the page
 * contains a marker element; failed loads are retried on a 5-second one-shot timer, and a
 * 30-second timer catches navigations that never finish. Commands such as dial, hang up, share and
 * log in are turned into page script calls through InvokeScript. The page answers through the
 * ComVisible on* methods, which parse status strings into enums and set bound properties whose
 * setters move the window, switch full-screen mode and post or clear global messages.
 * WebSiteStatus is the shared gate: queued script calls run only once onWebPluginLoaded has set it
 * to WebPluginLoaded. Client must be assigned before OnWndLoaded runs, because that is where the
 * load and provisioning handlers are attached.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Input;
using System.Windows;
using Microsoft.Lync.Model;
using LyncAddOn.Command;
using LyncAddOn.Constant;
using LyncAddOn.Manager;
using System.Windows.Threading;
using mshtml;
using Logging;
using System.Windows.Data;
using System.Text.RegularExpressions;
using System.Windows.Navigation;
using System.Collections.Generic;
using System.Linq;
using LyncAddOn.View;
using System.Reflection;
using System.ComponentModel;
using LyncAddOn.Helper;

namespace LyncAddOn.ViewModel
{
    /// <summary>
    /// ComVisible lets the hosted page reach the public on* methods through the object set as
    /// ObjectForScripting.
    /// </summary>
    [ComVisible(true)]
    public class ContentViewModel : BaseViewModel
    {
        /* Bound Properties */
        WebBrowser _contentClient;
        /// <summary>
        /// Assigning the browser also registers this instance as the page's scripting object. The
        /// value must not be null, because the setter dereferences it straight away.
        /// </summary>
        public WebBrowser Client
        {
            get { return _contentClient; }
            set
            {
                _contentClient = value;
                _contentClient.ObjectForScripting = this;
            }
        }
        /// <summary>
        /// Filled in by OnWndLoaded from the loaded window's interop handle.
        /// </summary>
        public IntPtr ViewHandle { get; set; }

        /* timer that's used to check webpage is loaded for sure  */
        System.Timers.Timer _timerDelayLoadContentPage = new System.Timers.Timer(5000);

        /* timer used to count page navigation, otherwise it will NEVER is TIMEOUT. */
        System.Timers.Timer _timerPageNavigateTimeOut = new System.Timers.Timer(30 * 1000);

        /* timer used to count login operation time */
        System.Timers.Timer _timerLoginToPrivisionOKTimeOut = new System.Timers.Timer(60 * 1000);

        /// <summary>
        /// True from the Navigate call until Client_LoadCompleted runs. The 30-second timeout
        /// reports a failure only while this is still set, so a page that loads in time is not also
        /// reported as timed out.
        /// </summary>
        private bool _beginNavigate = false;
        /// <summary>
        /// Set by TriggerCountingLoginTimeOut. It is cleared by PROVISION_SUCCESS, by a plugin
        /// version mismatch or by the login timeout itself, so at most one of these ends a given
        /// countdown.
        /// </summary>
        private bool _beginLogin = false;

        /// <summary>
        /// At most one login window exists. This is null whenever none is open, and it is reset by
        /// the window's Closed handler, by CloseLoginWnd and by OnLoginContentPage.
        /// </summary>
        LyncAddOn.View.Login _loginWnd = null;

        /// <summary>
        /// Number of delayed navigation retries already used. It is capped at 3 in
        /// DelayRetryNavigate and reset to 0 by a manual reload or a successful load.
        /// </summary>
        private int _tryCount;

        /// <summary>
        /// All three timers are one-shot (AutoReset false), so each Start produces one Elapsed.
        /// System.Timers raises Elapsed on a thread-pool thread, which is why the handlers queue
        /// their navigation work on the UI dispatcher.
        /// </summary>
        public ContentViewModel()
        {
            _timerDelayLoadContentPage.Elapsed += new System.Timers.ElapsedEventHandler(_timerDelayLoadPage_Elapsed);
            _timerDelayLoadContentPage.AutoReset = false;
            _timerPageNavigateTimeOut.Elapsed += new System.Timers.ElapsedEventHandler(_timerPageNavigateTimeOut_Elapsed);
            _timerPageNavigateTimeOut.AutoReset = false;
            _timerLoginToPrivisionOKTimeOut.Elapsed += new System.Timers.ElapsedEventHandler(_timerLoginToPrivisionOKTimeOut_Elapsed);
            _timerLoginToPrivisionOKTimeOut.AutoReset = false;
            LyncClientManager.Instance.LyncSignedIn += new Action(LyncInstance_LyncSignedIn);
            LyncClientManager.Instance.LyncSignedOut += new Action(LyncInstance_LyncSignedOut);
            // The user name is pre-filled only when the provisioning model keeps saved
            // credentials, so the login window can open with it already filled in.
            if (ProvisionManager.Instance.ProvisionModel.SavePassword)
            {
                UserName = ProvisionManager.Instance.ProvisionModel.UserName;
            }
        }

        /// <summary>
        /// The window starts far outside the visible desktop. The CallStatus setter moves it to 0
        /// when a call connects and back to -5000 when the call disconnects.
        /// </summary>
        private double _top = -5000;
        public double Left
        {
            get { return _left; }
            set
            {
                _left = value;
                OnPropertyChanged("Left");
            }
        }

        public double Top
        {
            get { return _top; }
            set
            {
                _top = value;
                OnPropertyChanged("Top");
            }
        }

        private double _width = 500;
        public double Width
        {
            get { return _width; }
            set
            {
                _width = value;
                OnPropertyChanged("Width");
            }
        }

        private double _conWndWidth = 380;
        public double ConWndWidth
        {
            get
            {
                return _conWndWidth;
            }
            set
            {
                _conWndWidth = value;
                OnPropertyChanged("ConWndWidth");
            }
        }

        private double _height = 500;
        public double Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
                OnPropertyChanged("Height");
            }
        }

        private double _left;
        private string _callPassword = String.Empty;
        Contact _currentContact = null;
        public Contact CurrentContact
        {
            get { return _currentContact; }
            set
            {
                _currentContact = value;
                OnPropertyChanged("CurrentContact");
            }
        }

        public string CallPassword
        {
            get { return _callPassword; }
            private set
            {
                _callPassword = value;
                OnPropertyChanged("CallPassword");
            }
        }

        bool _fullScreenMode = false;
        public bool FullScreenMode
        {
            get { return _fullScreenMode; }
            set
            {
                _fullScreenMode = value;
                OnPropertyChanged("FullScreenMode");
            }
        }

        ContentConnectionStatus _currentStatus = ContentConnectionStatus.IDLE;
        /// <summary>
        /// Raises IsSendingContent as well because that value is derived from this status. Any
        /// status other than RECEIVING also turns full-screen mode off.
        /// </summary>
        public ContentConnectionStatus CurrentStatus
        {
            get
            {
                return _currentStatus;
            }
            set
            {
                _currentStatus = value;
                OnPropertyChanged("CurrentStatus");
                OnPropertyChanged("IsSendingContent");
                if (_currentStatus != ContentConnectionStatus.RECEIVING)
                {
                    FullScreenMode = false;
                }
            }
        }

        CallConnectionStatus _callStatus = CallConnectionStatus.DISCONNECTED;
        /// <summary>
        /// Example: CONNECTED sets Top to 0. DISCONNECTED turns off full screen, sets Top to -5000
        /// and resets a non-idle content status to IDLE, which clears full screen again through the
        /// CurrentStatus setter. Intermediate states such as DIALING leave the position unchanged.
        /// </summary>
        public CallConnectionStatus CallStatus
        {
            get
            {
                return _callStatus;
            }
            set
            {
                _callStatus = value;
                OnPropertyChanged("CallStatus");
                OnPropertyChanged("IsCallConnected");
                if (IsCallDisconnected)
                {
                    FullScreenMode = false;
                    this.Top = -5000;
                    if (!IsContentIdle)
                    {
                        CurrentStatus = ContentConnectionStatus.IDLE;
                    }
                }
                else if (IsCallConnected)
                {
                    this.Top = 0;
                }

                Logging.LogMgr.LogMessage("Call status changed to: " + _callStatus);
            }
        }

        public bool IsContentIdle
        {
            get { return ContentConnectionStatus.IDLE.Equals(CurrentStatus); }
        }

        public bool IsCallConnected
        {
            get { return CallStatus == CallConnectionStatus.CONNECTED; }
        }
      
        public bool IsCallDisconnected
        {
            get { return CallConnectionStatus.DISCONNECTED.Equals(CallStatus); }
        }

        /// <summary>
        /// True only when the call is CONNECTED and the page reports SENDING at the same moment.
        /// </summary>
        public bool IsSendingContent
        {
            get
            {
                return IsCallConnected && ContentConnectionStatus.SENDING.Equals(CurrentStatus);
            }
        }

        string _signInAddress = String.Empty;
        public string SignInAddress
        {
            get { return _signInAddress; }
            set
            {
                _signInAddress = value;
                OnPropertyChanged("SignInAddress");
            }
        }

        string _userName = String.Empty;
        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                OnPropertyChanged("UserName");
            }
        }

        EnumLoginStatus _loginStatus;
        /// <summary>
        /// RequestCredential posts an INVALID_CREDENTIAL provision message, with ReLogin as its
        /// action, and opens the login window at once. SignedIn removes any provision message that
        /// is still shown.
        /// </summary>
        public EnumLoginStatus LoginStatus
        {
            get { return _loginStatus; }
            set
            {
                Logging.LogMgr.LogMessage("Login status changed to: " + value);
                _loginStatus = value;
                OnPropertyChanged("LoginStatus");
                if (_loginStatus == EnumLoginStatus.RequestCredential)
                {
                    GlobalMessageManager.Instance.AddMessage(MessageType.Provision, LyncAddOn.Constant.MessageCode.INVALID_CREDENTIAL, ReLogin);
                    ReLogin.Execute(null);
                }
                else if (_loginStatus == EnumLoginStatus.SignedIn)
                {
                    GlobalMessageManager.Instance.MessageList.Remove(MessageType.Provision);
                }
            }
        }

        EnumWebSiteStatus _webSiteStatus;
        public EnumWebSiteStatus WebSiteStatus
        {
            get { return _webSiteStatus; }
            set
            {
                Logging.LogMgr.LogMessage("Web site status changed to: " + value);
                _webSiteStatus = value;
                OnPropertyChanged("WebSiteStatus");
            }
        }

        private CallDisconnectCode _disconnectCode;

        public CallDisconnectCode DisconnectCode
        {
            get { return _disconnectCode; }
            set { _disconnectCode = value; OnPropertyChanged("DisconnectCode"); }
        }

        CallLicenseStatus _callLicStatus = CallLicenseStatus.SUCCESS;
        public CallLicenseStatus CallLicStatus
        {
            get { return _callLicStatus; }
            set { _callLicStatus = value; OnPropertyChanged("CallLicStatus"); }
        }

        CallPasswordStatus _callPwdStatus;
        public CallPasswordStatus CallPwdStatus
        {
            get { return _callPwdStatus; }
            set { _callPwdStatus = value; OnPropertyChanged("CallPwdStatus"); }
        }

        private ShareType _currentShareType = ShareType.Desktop;

        /// <summary>
        /// Raises a change only for the derived IsSharingProgram value; no change notification is
        /// raised for CurrentShareType itself.
        /// </summary>
        public ShareType CurrentShareType
        {
            get { return _currentShareType; }
            set
            {
                _currentShareType = value;
                OnPropertyChanged("IsSharingProgram");
            }
        }

        public bool IsSharingProgram
        {
            get { return CurrentShareType == ShareType.Program; }
        }

        bool _sharedAppOverlapped;
        public bool SharedAppOverlapped
        {
            get { return _sharedAppOverlapped; }
            set { _sharedAppOverlapped = value; OnPropertyChanged("SharedAppOverlapped"); }
        }

        #region Commands

        ICommand _shareMonitor = null;
        /// <summary>
        /// Each command is created lazily on first read and then cached, so bindings always get the
        /// same instance.
        /// </summary>
        public ICommand ShareMonitor
        {
            get
            {
                if (_shareMonitor == null)
                {
                    _shareMonitor = new RelayCommand<ShareType>(OnShareMonitor);
                }
                return _shareMonitor;
            }
        }

        /// <summary>
        /// Asks the page for its monitor list, which is keyed by numeric handle strings. The first
        /// key is used by default. For Secondary_Monitor with at least two entries, the second key
        /// is used and the share bar moves to the first screen that is not the primary. Example:
        /// keys "101" and "202" with Secondary_Monitor share handle 202. With a single entry the
        /// request falls back to the primary screen, and with none nothing happens.
        /// </summary>
        void OnShareMonitor(ShareType type)
        {
            IntPtr wndHandle = IntPtr.Zero;
            Dictionary<string, string> monitors = JArray.ExeJSPArrayFuncToDict(_contentClient, "getMonitorList");
            if (monitors.Count > 0)
            {
                string key = monitors.Keys.ElementAt(0);
                System.Windows.Forms.Screen cSharpScreen = System.Windows.Forms.Screen.PrimaryScreen;

                if (type == ShareType.Secondary_Monitor && monitors.Count > 1)
                {
                    key = monitors.Keys.ElementAt(1);
                    foreach (System.Windows.Forms.Screen s in System.Windows.Forms.Screen.AllScreens)
                    {
                        if (!s.Equals(System.Windows.Forms.Screen.PrimaryScreen))
                        {
                            cSharpScreen = s;
                            break;
                        }
                    }
                }

                ShowShareBar(cSharpScreen.Bounds);

                // Int32.Parse throws FormatException if the page returns a key that is not a
                // number.
                wndHandle = new IntPtr(Int32.Parse(key));
                CurrentShareType = ShareType.Desktop;
                InvokeScript(JSFunctionName.shareContent, new Object[] { wndHandle, "Monitor" });
            }
        }

        /// <summary>
        /// Screen bounds are in device pixels, while WPF positions are in device-independent units.
        /// Example: a screen at Left 1920 and Width 2880 with DPIRatio 1.5 puts the bar at Left
        /// 1280 with Width 1920.
        /// </summary>
        private void ShowShareBar(System.Drawing.Rectangle screenBounds)
        {
            //place the share top bar on the proper monitor.
            if (!ShareBar.Instance.IsVisible)
            {
                ShareBar.Instance.Visibility = System.Windows.Visibility.Visible;
            }
            ShareBar.Instance.Left = screenBounds.Left / ViewManager.Instance.DPIRatio;
            ShareBar.Instance.Top = screenBounds.Top / ViewManager.Instance.DPIRatio;
            ShareBar.Instance.Width = screenBounds.Width / ViewManager.Instance.DPIRatio;
        }

        private ICommand _sharePrograms;
        public ICommand SharePrograms
        {
            get
            {
                if (_sharePrograms == null)
                {
                    _sharePrograms = new RelayCommand<IList<IntPtr>>(OnSharePrograms);
                }
                return _sharePrograms;
            }
        }

        /// <summary>
        /// Only the first handle is shared. It also decides which screen gets the share bar,
        /// through Screen.FromHandle. A null or empty list does nothing.
        /// </summary>
        private void OnSharePrograms(IList<IntPtr> programHandles)
        {
            if (programHandles == null || programHandles.Count <= 0)
            {
                return;
            }
            //place the share top bar on the proper monitor.
            if (ShareBar.Instance == null)
            {
                Logging.LogMgr.LogError("Initialize share bar window ERROR!");
            }
            else
            {
                System.Windows.Forms.Screen sharedScreen = System.Windows.Forms.Screen.FromHandle(programHandles[0]);
                ShowShareBar(sharedScreen.Bounds);
            }
            // Set before the script call, so IsSharingProgram is already true while the page
            // starts sharing.
            CurrentShareType = ShareType.Program;
            InvokeScript(JSFunctionName.shareContent, new Object[] { programHandles[0], "Application" });
        }

        private ICommand _stopSharing;
        public ICommand StopSharing
        {
            get
            {
                if (_stopSharing == null)
                {
                    _stopSharing = new RelayCommand(OnStopSharing);
                }
                return _stopSharing;
            }
        }

        public void OnStopSharing()
        {
            // The page stops the current share. Content status updates come back later through
            // onContentStatus.
            InvokeScript(JSFunctionName.stopContent);
        }

        private ICommand _dial;
        public ICommand Dial
        {
            get
            {
                if (_dial == null)
                {
                    _dial = new RelayCommand<Contact>(OnDial);
                }
                return _dial;
            }
        }

        public void OnDial(Contact contact)
        {
            //for sip:/tel:, where a tel: URI has no '@' and its number runs to the end
            int numberEnd = contact.Uri.IndexOf('@') < 0 ? contact.Uri.Length : contact.Uri.IndexOf('@');
            Logging.LogMgr.LogMessage("Try to dial: " + contact.Uri.ToLower().Substring(4, numberEnd - 4) + ", call status: " + CallStatus);
            // Dialing is allowed only from DISCONNECTED. Any other state just returns after the
            // log line.
            if (CallStatus != LyncAddOn.Constant.CallConnectionStatus.DISCONNECTED)
            {
                return;
            }
            // DIALING is set before the script call, so a second dial request is refused while
            // this one is in progress.
            this.CallStatus = CallConnectionStatus.DIALING;
            CurrentContact = contact;
            SharedAppOverlapped = false;
            InvokeScript(JSFunctionName.dialTerminal, new Object[] { contact.Uri.ToLower().Substring(4, numberEnd - 4) });
        }

        private ICommand _hangup;
        public ICommand Hangup
        {
            get
            {
                if (_hangup == null)
                {
                    _hangup = new RelayCommand(OnHangup);
                }
                return _hangup;
            }
        }

        public void OnHangup()
        {
            InvokeScript(JSFunctionName.hangupCall);
        }

        private ICommand _pinUnpinTopBar;
        public ICommand PinUnpinTopBar
        {
            get
            {
                if (_pinUnpinTopBar == null)
                {
                    _pinUnpinTopBar = new RelayCommand(OnPinUnpinTopBar);
                }
                return _pinUnpinTopBar;
            }
        }

        public void OnPinUnpinTopBar()
        {
            // Flips the pin flag kept on the shared client model.
            LyncClientManager.Instance.ClientModel.IsPinShareTopBar = !LyncClientManager.Instance.ClientModel.IsPinShareTopBar;
        }

        private ICommand _loginContentPage;
        public ICommand LoginContentPage
        {
            get
            {
                if (_loginContentPage == null)
                {
                    _loginContentPage = new RelayCommand<System.Windows.Controls.PasswordBox>(OnLoginContentPage);
                }
                return _loginContentPage;
            }
        }

        /// <summary>
        /// Shows the splash screen, sends the sign-in address, user name and password to the page,
        /// clears provision messages and closes the login window.
        /// </summary>
        private void OnLoginContentPage(System.Windows.Controls.PasswordBox password)
        {
            App.ShowSplashWindow();
            // The field is cleared before Close, so the window's Closed handler and any later
            // ReLogin both see that no window is open.
            var lastWnd = _loginWnd;
            _loginWnd = null;
            InvokeScript(JSFunctionName.loginWithPasswdAndUserName, LyncClientManager.Instance.ClientModel.LyncSignInAddr, UserName, password.Password);
            GlobalMessageManager.Instance.MessageList.Remove(MessageType.Provision);
            lastWnd.Close();
            // Credentials are written back to the provisioning model only when saving is turned
            // on. LoginWithSavedPasswdAndUserName reuses them later.
            if (LyncAddOn.Manager.ProvisionManager.Instance.ProvisionModel.SavePassword)
            {
                LyncAddOn.Manager.ProvisionManager.Instance.ProvisionModel.UserName = UserName;
                LyncAddOn.Manager.ProvisionManager.Instance.ProvisionModel.Password = password.Password;
            }
        }

        private void LoginWithSavedPasswdAndUserName()
        {
            InvokeScript(JSFunctionName.loginWithPasswdAndUserName, LyncClientManager.Instance.ClientModel.LyncSignInAddr, ProvisionManager.Instance.ProvisionModel.UserName, ProvisionManager.Instance.ProvisionModel.Password);
        }

        /// <summary>
        /// Without saved credentials, the page is asked to log in with only the sign-in address.
        /// Otherwise the saved user name and password are sent.
        /// </summary>
        private void LoginWithDefaultCredential()
        {
            if (!ProvisionManager.Instance.ProvisionModel.SavePassword)
            {
                InvokeScript(JSFunctionName.loginAsDefault, new Object[] { LyncClientManager.Instance.ClientModel.LyncSignInAddr });
            }
            else
            {
                LoginWithSavedPasswdAndUserName();
            }
        }

        private ICommand _wndLoaded;
        public ICommand WindowLoaded
        {
            get
            {
                if (_wndLoaded == null)
                {
                    _wndLoaded = new RelayCommand<Tuple<object, EventArgs>>(OnWndLoaded);
                }
                return _wndLoaded;
            }
        }

        /// <summary>
        /// Item1 must be the Window. The handlers are attached here, so if this runs more than once
        /// the same handlers are attached again.
        /// </summary>
        public void OnWndLoaded(Tuple<object, EventArgs> parameters)
        {
            var wnd = (Window)parameters.Item1;
            ViewHandle = new System.Windows.Interop.WindowInteropHelper(wnd).Handle;
            LyncAddOn.Manager.ProvisionManager.Instance.ProvisionModel.PropertyChanged += new PropertyChangedEventHandler(ProvisionModel_PropertyChanged);
            Client.LoadCompleted += new LoadCompletedEventHandler(Client_LoadCompleted);
            // The binding has no Source, so it reads IsCallConnected from the window's
            // DataContext. BooleanToVisibilityConverter makes the window Visible only while the
            // call is CONNECTED and Collapsed otherwise.
            Binding b = new Binding("IsCallConnected");
            b.Converter = new BooleanToVisibilityConverter();
            wnd.SetBinding(Window.VisibilityProperty, b);
        }

        private ICommand _changeViewMode;
        public ICommand ChangeViewMode
        {
            get
            {
                if (_changeViewMode == null)
                {
                    _changeViewMode = new RelayCommand(OnChangeViewMode);
                }
                return _changeViewMode;
            }
        }

        public void OnChangeViewMode()
        {
            FullScreenMode = !FullScreenMode;
        }

        private ICommand _reloadPage;
        public ICommand ReloadPage
        {
            get
            {
                if (_reloadPage == null)
                {
                    // Also handed to the global message manager as the retry action of the
                    // cannot-access-server message.
                    _reloadPage = new RelayCommand(OnReloadPage, null, CommandName.RETRY);
                }
                return _reloadPage;
            }
        }

        /// <summary>
        /// Resetting the counter gives a manual reload a fresh set of three delayed retries.
        /// </summary>
        private void OnReloadPage()
        {
            _tryCount = 0;
            NavigateToPage();
        }

        private ICommand _reLogin;
        public ICommand ReLogin
        {
            get
            {
                if (_reLogin == null)
                {
                    _reLogin = new RelayCommand(OnReLogin, null, CommandName.RETRY);
                }
                return _reLogin;
            }
        }

        /// <summary>
        /// Creates and shows the login window if none exists, or brings a minimized one back to
        /// normal. Either way the window is then activated.
        /// </summary>
        private void OnReLogin()
        {
            if (_loginWnd == null)
            {
                _loginWnd = new View.Login();
                _loginWnd.DataContext = this;
                _loginWnd.Closed += new EventHandler(LoginWnd_Closed);
                _loginWnd.Show();
            }
            else
            {
                if (_loginWnd.WindowState == WindowState.Minimized)
                {
                    _loginWnd.WindowState = WindowState.Normal;
                }
            }
            _loginWnd.Activate();
        }

        /// <summary>
        /// Callable from outside. The reference is cleared even when the window was already hidden.
        /// </summary>
        public void CloseLoginWnd()
        {
            if (_loginWnd != null)
            {
                if (_loginWnd.IsVisible)
                {
                    _loginWnd.Close();
                }
                _loginWnd = null;
            }
        }

        private ICommand _trustServerCertificate;
        public ICommand TrustServerCertificate
        {
            get
            {
                if (_trustServerCertificate == null)
                {
                    _trustServerCertificate = new RelayCommand<bool>(OnTrustServerCertificate);
                }
                return _trustServerCertificate;
            }
        }

        private void OnTrustServerCertificate(bool trust)
        {
            
        }

        /* end Commands */
 #endregion

        private void LoginWnd_Closed(object sender, EventArgs e)
        {
            // Lets the next ReLogin build a new window instead of activating one that is already
            // closed.
            _loginWnd = null;
        }
        
        
        /* private functions */
        private void NavigateToPage()
        {
            Uri thisUri;
            // Only an absolute URI is accepted. A bad address is reported at once with a reload
            // action and is not retried on the timer.
            if (Uri.TryCreate(ProvisionManager.Instance.ProvisionModel.ServerAddress, UriKind.Absolute, out thisUri))
            {
                try
                {
                    LogMgr.LogMessage("Navigating to server. = " + ProvisionManager.Instance.ProvisionModel.ServerAddress);
                    // The flag and the 30-second timer are set before Navigate, so a load that
                    // completes immediately still finds them to clear.
                    _beginNavigate = true;
                    _timerPageNavigateTimeOut.Start();
                    Client.Navigate(thisUri);
                }
                catch (Exception e)
                {
                    // A synchronous Navigate failure cancels the timeout and falls into the same
                    // delayed retry as a failed load.
                    _beginNavigate = false;
                    _timerPageNavigateTimeOut.Stop();
                    LogMgr.LogException(e);
                    DelayRetryNavigate();
                }
            }
            else
            {
                LogMgr.LogError("The provision server uri is invlaid: " + ProvisionManager.Instance.ProvisionModel.ServerAddress);
                WebSiteStatus = EnumWebSiteStatus.DocNotLoaded;
                GlobalMessageManager.Instance.AddMessage(MessageType.Website, MessageCode.CANNOT_ACCESS_SERVER, this.ReloadPage);
            }
        }

        /// <summary>
        /// Each call starts the 5-second timer at most once; a call made while it is already
        /// running neither restarts it nor counts. Example: the first three failures push _tryCount
        /// to 1, 2 and 3, each followed by a retry. The fourth failure finds 3 and posts the
        /// cannot-access message, so there are at most four attempts in all.
        /// </summary>
        private void DelayRetryNavigate()
        {
            if (_tryCount < 3)
            {
                if (!_timerDelayLoadContentPage.Enabled)
                {
                    _tryCount++;
                    _timerDelayLoadContentPage.Start();
                    LogMgr.LogMessage("Begin DelayRetryNavigate timer, RetryCount= 3");
                }
            }
            else
            {
                LogMgr.LogMessage("Navigate to  page got exception 3 times.");
                WebSiteStatus = EnumWebSiteStatus.DocNotLoaded;
                GlobalMessageManager.Instance.AddMessage(MessageType.Website, MessageCode.CANNOT_ACCESS_SERVER, this.ReloadPage);
            }
        }

        /*  the navigation time out is different from timer DelayRetryNavigate.
         * The DelayRetryNavigate use a Content detect as flag.
         * So if we call navigate and start the timer again it will NEVER be called. 
         */
        private void _timerPageNavigateTimeOut_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread. If Client_LoadCompleted has already cleared
            // _beginNavigate, the page answered in time and nothing is reported.
            _timerPageNavigateTimeOut.Stop();
            if(_beginNavigate)
            {
                _beginNavigate = false;
                LogMgr.LogMessage("Navigate TIMEOUT to return Client_LoadCompleted().");
                WebSiteStatus = EnumWebSiteStatus.DocNotLoaded;
                GlobalMessageManager.Instance.AddMessage(MessageType.Website, MessageCode.CANNOT_ACCESS_SERVER, this.ReloadPage);
            }
            else
            {
                LogMgr.LogMessage("Navigate to webpage NOT time out.");
            }
        }

        private void _timerDelayLoadPage_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Skips the retry if the page plugin came up during the 5-second wait. Navigation
            // itself is queued on the UI dispatcher because the browser belongs to that thread.
            if (WebSiteStatus != EnumWebSiteStatus.WebPluginLoaded)
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    LogMgr.LogMessage("DelayRetryNavigate timer elapsed, and retry to navigate. RetryCount= " + _tryCount);
                    NavigateToPage();
                }));
            }
            _timerDelayLoadContentPage.Stop();
        }

        /// <summary>
        /// Fires 60 seconds after TriggerCountingLoginTimeOut(true) unless PROVISION_SUCCESS or a
        /// version mismatch cancelled it. The TIMEOUT message has no retry action.
        /// </summary>
        private void _timerLoginToPrivisionOKTimeOut_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _timerLoginToPrivisionOKTimeOut.Stop();
            if (_beginLogin)
            {
                _beginLogin = false;
                LogMgr.LogMessage("TIMEOUT for login (webpage loaded <--> privision ok) !!!");
                GlobalMessageManager.Instance.AddMessage(MessageType.Provision, LyncAddOn.Constant.MessageCode.TIMEOUT);
            }
        }

        /// <summary>
        /// Stop followed by Enabled=true restarts the full 60-second countdown from zero; passing
        /// false cancels it.
        /// </summary>
        public void TriggerCountingLoginTimeOut(bool bStart)
        {
            _beginLogin = bStart;
            _timerLoginToPrivisionOKTimeOut.Stop();
            _timerLoginToPrivisionOKTimeOut.Enabled = bStart;
        }

        private void ProvisionModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //change SSL server address -> reload page
            if(e.PropertyName.Equals("ServerAddress"))
            {
                // Leaving WebPluginLoaded makes InvokeScript drop script calls until the reloaded
                // page reports its plugin again. Other property changes are ignored.
                WebSiteStatus = EnumWebSiteStatus.DocNotLoaded;// mark for reload page.
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    LogMgr.LogMessage(" server address updated, try to reload it.");
                    NavigateToPage();
                }));
            }
        }

        // executed at main thread!
        // call back for page loaded, check if ["css_webpage_loaded"] div element is present.
        // page might get loaded if we see 
        // navigated to:  res://ieframe.dll/navcancl.htm#about:blank
        // load error:    res://ieframe.dll/navcancl.htm#{SSL server address}
        void Client_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // The flag and timer are cleared first, so the navigation timeout cannot also report
            // this load, whatever the result.
            _beginNavigate = false;
            _timerPageNavigateTimeOut.Stop();
            var dom = (HTMLDocument)Client.Document;
            LogMgr.LogMessage("Page LoadCompleted title: => " + dom.title);
            if (dom.url.StartsWith("res://"))
            {
                LogMgr.LogWarning("Page LoadCompleted url: " + dom.url);
                if (dom.url.EndsWith("sslnavcancel.htm"))
                {
                    // Counted like any failed load, so a certificate that keeps being rejected
                    // ends in the cannot-access message.
                    Application.Current.Dispatcher.BeginInvoke((Action)(()=>
                        {
                            DelayRetryNavigate();
                        }));
                    return;
                }
                else if (dom.url.IndexOf("SSLError") > 0)
                {
                    LogMgr.LogError("Server certificate was rejected, page not loaded: " + dom.url);
                    WebSiteStatus = EnumWebSiteStatus.DocNotLoaded;
                    GlobalMessageManager.Instance.AddMessage(MessageType.Website, MessageCode.CANNOT_ACCESS_SERVER, this.ReloadPage);
                    return;
                }
            }

            // The marker element is what proves the server page loaded; a page without it,
            // including any other error page, counts as a failed attempt.
            if (dom.getElementById("css_webpage_loaded") == null)
            {
                LogMgr.LogMessage("Can't find [css_webcontent_loaded]! and DelayRetryNavigate...");
                DelayRetryNavigate();
            }
            else
            {
                // On success the retry counter resets, website messages are cleared and the
                // 60-second login countdown starts; onLoginStatus or onWebPluginLoaded are
                // expected to stop it.
                _tryCount = 0;
                WebSiteStatus = EnumWebSiteStatus.DocLoaded;
                GlobalMessageManager.Instance.MessageList.Remove(MessageType.Website);
                TriggerCountingLoginTimeOut(true);
                LogMgr.LogMessage("WebPage loaded, Begin counting the login time out...");
            }

            // Any load that happens during a call marks the call as ABORTED and DISCONNECTED.
            // Through the CallStatus setter this hides the window and sets content back to IDLE.
            if (CallStatus != CallConnectionStatus.DISCONNECTED)
            {
                DisconnectCode = CallDisconnectCode.ABORTED;
                CallStatus = CallConnectionStatus.DISCONNECTED;
            }
        }

        void LyncInstance_LyncSignedOut()
        {
            //log out script;
            if (WebSiteStatus == EnumWebSiteStatus.WebPluginLoaded)
            {
                InvokeScript(JSFunctionName.logout);
            }
        }

        void LyncInstance_LyncSignedIn()
        {
            // Closes the most recent download prompt if it is still on screen. Logging in itself
            // waits for onWebPluginLoaded to report PLUGIN_INITIALIZED.
            if (DownloadMsgBox.LastMsgBox != null && DownloadMsgBox.LastMsgBox.IsVisible)
            {
                DownloadMsgBox.LastMsgBox.Close();
            }
            LogMgr.LogMessage("Wait for Webplugin Loaded event...");
        }

        /// <summary>
        /// Runs after the page reports PLUGIN_INITIALIZED. The login and setSipUserName calls are
        /// queued in that order, and only when Lync is signed in. WebPlugin messages are cleared in
        /// every case.
        /// </summary>
        private void LoginCssServer()
        {
            LogMgr.LogMessage("Login to CSS Server");
            if(LyncClientManager.Instance.ClientModel.LyncState == ClientState.SignedIn)
            {
                LoginWithDefaultCredential();
                InvokeScript(JSFunctionName.setSipUserName, new Object[] { LyncClientManager.Instance.ClientModel.LyncSignInAddr });
                SignInAddress = LyncClientManager.Instance.ClientModel.LyncSignInAddr;
            }
            GlobalMessageManager.Instance.MessageList.Remove(MessageType.WebPlugin);
        }

        /* invoke script function async */
        public void InvokeScript(JSFunctionName funcName, params Object[] args)
        {
            // For the login call only the sign-in address and user name are logged, so the
            // password in args[2] never reaches the log.
            if (funcName == JSFunctionName.loginWithPasswdAndUserName)
            {
                LogMgr.LogMessage("Invoke script [" + funcName + "] with: " + args[0] + ", " + args[1]);
            }
            else
            {
                LogMgr.LogMessage("Invoke script [" + funcName + "] with: " + string.Join(", ", args));
            }
            // Queued on the UI dispatcher, so callers on timer threads are safe and calls run in
            // the order they were queued. The WebPluginLoaded check happens when the call runs,
            // not when it is queued. Any script result is discarded, and exceptions are logged and
            // swallowed; for example, Hangup while only DocLoaded just logs a warning.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (WebSiteStatus == EnumWebSiteStatus.WebPluginLoaded)  //prevent null ref exception
                    {
                        _contentClient.InvokeScript(funcName.ToString(), args);
                        LogMgr.LogMessage(String.Format("InvokeScript [{0}] return.", funcName.ToString()));
                    }
                    else
                    {
                        LogMgr.LogWarning("Can't invoke js method in [" + WebSiteStatus + "] state.");
                    }
                }
                catch (Exception e)
                {
                    LogMgr.LogException(e, funcName.ToString());
                }
            }));
        }

        //**************************javascript interfaces ...***********************************
        //*************************************************************************************
        [ComVisible(true)]
        public void onContentStatus(string status)
        {
            // Status names are parsed without regard to case, and numeric strings parse too. IDLE
            // hides the full-screen tooltip and RECEIVING shows it before CurrentStatus is set. An
            // unknown name changes nothing.
            LogMgr.LogMessage("On JS ContentStatus: " + status);
            ContentConnectionStatus cStatus;
            if (Enum.TryParse<ContentConnectionStatus>(status, true, out cStatus))
            {
                if (cStatus == ContentConnectionStatus.IDLE)
                {
                    ContentBrowser.Instance.HideFullScreenToolTip();
                }
                else if (cStatus == ContentConnectionStatus.RECEIVING)
                {
                    ContentBrowser.Instance.ShowFullScreenToolTip();
                }
                CurrentStatus = cStatus;
            }
            else
            {
                LogMgr.LogWarning("UNKNOWN content status: " + status);
            }
        }

        [ComVisible(true)]
        public void onCallStatus(string status)
        {
            // A recognized name goes through the CallStatus setter, so DISCONNECTED or CONNECTED
            // also repositions the window.
            LogMgr.LogMessage("On JS CallStatus: " + status);
            CallConnectionStatus cStatus;
            if (Enum.TryParse<CallConnectionStatus>(status, true, out cStatus))
            {
                CallStatus = cStatus;
            }
            else
            {
                LogMgr.LogWarning("UNKNOWN call status: " + status);
            }
        }

        [ComVisible(true)]
        public void onCallLicenseStatus(string licStatus)
        {
            // Stores the parsed license status for the bindings; an unknown value is logged and
            // the previous status kept.
            LogMgr.LogMessage("On JS CallLicenseStatus: " + licStatus);
            CallLicenseStatus cStatus;
            if (Enum.TryParse<CallLicenseStatus>(licStatus, true, out cStatus))
            {
                CallLicStatus = cStatus;
            }
            else
            {
                LogMgr.LogWarning("UNKNOWN call license status: " + licStatus);
            }
        }

        [ComVisible(true)]
        public void onCallPwdStatus(string callPwdStatus)
        {
            // Stores the parsed call password status; an unknown value is logged and the previous
            // status kept.
            LogMgr.LogMessage("On JS CallPwdStatus: " + callPwdStatus);
            CallPasswordStatus ePwdStatus;
            if (Enum.TryParse<CallPasswordStatus>(callPwdStatus, true, out ePwdStatus))
            {
                CallPwdStatus = ePwdStatus;
            }
            else
            {
                LogMgr.LogWarning("UNKNOWN call password status: " + callPwdStatus);
            }
        }

        [ComVisible(true)]
        public void onCallDisconnected(string code)
        {
            LogMgr.LogMessage("On JS CallDisconnected, code: " + code);
            // The prefix checks are case-sensitive and remove everything up to the first
            // underscore. Example: "DISCONNECT_ABORTED" becomes "ABORTED" and "exception_A_B"
            // becomes "A_B". The call status itself is not changed here.
            if(code.StartsWith("exception_") || code.StartsWith("DISCONNECT_"))
            {
                code = code.Substring(code.IndexOf('_') + 1);
            }

            CallDisconnectCode discCode;
            if (Enum.TryParse<CallDisconnectCode>(code, true, out discCode))
            {
                DisconnectCode = discCode;
            }
            else
            {
                LogMgr.LogWarning("UNKNOWN call disconnect code.");
            }
        }

        [ComVisible(true)]
        public void onMeetingUriPattern(string pattern)
        {
            LogMgr.LogMessage("On JS MeetingUriPattern: " + pattern);
            // A null or empty pattern keeps the previous one. A pattern that is not valid makes
            // the Regex constructor throw back into the page's call.
            if (!String.IsNullOrEmpty(pattern))
            {
                ProvisionManager.Instance.ProvisionModel.AddonMeetingPattern = new Regex(pattern);
            }
        }

        [ComVisible(true)] 
        public void onLoginStatus(string status)
        {
            LogMgr.LogMessage("On JS LoginStatus: " + status);
            // The three named cases need an exact, case-sensitive match. Any other text is tried
            // as a MessageCode, without regard to case, and shown as a provision message.
            switch(status)
            {
                case "INVALID_CREDENTIAL":
                    LoginStatus = EnumLoginStatus.RequestCredential;//will send a new logon event to web page in case user trigger login from web page (css).
                    break;
                case "PROVISION_SUCCESS":
                    LoginStatus = EnumLoginStatus.SignedIn;
                    // The splash screen opened by OnLoginContentPage closes here, and a running
                    // login countdown stops.
                    App.CloseSplashWindow();
                    if (_beginLogin)
                    {
                        TriggerCountingLoginTimeOut(false);
                        LogMgr.LogMessage("Stop counting login time out. Because of onLoginStatus.PROVISION_SUCCESS");
                    }
                    break;
                case "LOGOUT_SUCCESS":
                    LoginStatus = EnumLoginStatus.SignedOut;
                    break;
                default:
                    MessageCode eProvCode;
                    if (Enum.TryParse<MessageCode>(status, true, out eProvCode))
                    {
                        //might be error occurred.
                        GlobalMessageManager.Instance.AddMessage(MessageType.Provision, eProvCode);
                    }
                    else
                    {
                        LogMgr.LogWarning("Normal provision result: " + status);
                    }
                    break;
            }
        }

        [ComVisible(true)] 
        public void onWebPluginLoaded(string status)
        {
            // Status values not named in the switch parse without error but cause no action.
            LogMgr.LogMessage("******************************On JS Web plugin load result: " + status + " **********************************");
            WebPluginStatus eWPStatus;
            if (Enum.TryParse<WebPluginStatus>(status, true, out eWPStatus))
            {
                switch (eWPStatus)
                {
                    case WebPluginStatus.PLUGIN_INITIALIZED:
                        // The status is set before LoginCssServer, so the login calls it queues
                        // pass the WebPluginLoaded check when they run.
                        WebSiteStatus = EnumWebSiteStatus.WebPluginLoaded;
                        LoginCssServer();
                        break;
                    case WebPluginStatus.PLUGIN_ALREADYINUSE:
                        GlobalMessageManager.Instance.AddMessage(MessageType.WebPlugin, MessageCode.WEBPLUGIN_ALREADYINUSE);
                        break;
                    case WebPluginStatus.VERSION_NOT_MATCH:
                        App.CloseSplashWindow();
                        // This calls the browser directly and synchronously because the address is
                        // needed right away. It therefore skips the WebPluginLoaded check in
                        // InvokeScript.
                        string addrForDownload = this._contentClient.InvokeScript(JSFunctionName.getAddOnDownloadAddress.ToString()).ToString();
                        LogMgr.LogMessage("getAddOnDownloadAddress return: " + addrForDownload);
                        DownloadMsgBox msgBox = new DownloadMsgBox(addrForDownload);
                        msgBox.Show();
                        // Stops the login countdown, because provisioning cannot finish until the
                        // add-on is updated.
                        TriggerCountingLoginTimeOut(false);
                        LogMgr.LogMessage("Stop counting login time out. Because of WebPluginStatus.VERSION_NOT_MATCH");
                        break;
                    case WebPluginStatus.NOT_INSTALL:
                        GlobalMessageManager.Instance.AddMessage(MessageType.WebPlugin, MessageCode.WEBPLUGIN_NOT_INSTALL);
                        break;
                }
            }
            else
            {
                LogMgr.LogWarning("UNKNOWN web plugin load result.");
            }
        }

        [ComVisible(true)]
        public void onPassPwdToWebPlugin(string pwd)
        {
            LogMgr.LogMessage("On JS PassPwdToWebPlugin");
        }

        [ComVisible(true)]
        public void onTrustServerCertificate(Dictionary<string, string> certInfo)
        {
            LogMgr.LogMessage("On JS TrustServerCertificate");
        }

        [ComVisible(true)]
        public void onAppContentLayeredStatus(Boolean bOverlapped)
        {
            // The flag comes from the page. OnDial resets it to false for each new call.
            LogMgr.LogMessage("On JS AppContentLayeredStatus: " + bOverlapped.ToString());
            SharedAppOverlapped = bOverlapped;
        }

        [ComVisible(true)]
        public String onQueryAddOnVersion()
        {
            // The entry assembly's version is returned to the page as a four-part
            // major.minor.build.revision string.
            String version = Assembly.GetEntryAssembly().GetName().Version.ToString();
            LogMgr.LogMessage("On JS Query Addon Version: " + version);
            return version;
        }

        [ComVisible(true)]
        public String onJSErrorLogInfo(string type, string message)
        {
            // Only logs what the page reports and returns an empty string to the script.
            LogMgr.LogMessage(String.Format("onJSErrorLogInfo:\r\n \t type= \"{0}\"; \t message= \"{1}\";",type,message));
            return "";
        }
    }
}
