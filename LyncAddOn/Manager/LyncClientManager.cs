/*
 * Keeps one LyncClient connection in step with the Lync process of this Windows session and passes
 * its sign-in and sign-out on to subscribers. Initialize shows the message window for HookProxy
 * and starts a background thread that polls once a second for the Lync main window. When the
 * window appears, the client object is fetched on the UI dispatcher, its events are registered and
 * the window is hooked; when the window vanishes, the hook and events are dropped. If no Lync
 * process is left in the session, HookProxy is killed and the application shuts down. A 15-second
 * timer started at sign-out kills the session's Lync process if no main window is found by then.
 */
using System;
using System.Linq;
using Microsoft.Lync.Model;
using System.Windows;
using System.Threading;
using System.Diagnostics;
using Logging;
using System.Windows.Threading;
using LyncAddOn.Helper;
using System.ComponentModel;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Extensibility;
using Microsoft.Win32;
using System.Timers;

namespace LyncAddOn.Manager
{
    public class LyncClientManager : INotifyPropertyChanged
    {
        #region Singleton
        /// <summary>
        /// Created when the type is first used; callers of Instance share this one object and with
        /// it its client, model and timer.
        /// </summary>
        private static LyncClientManager _instance = new LyncClientManager();
        public LyncClientManager()
        {
            _lyncHangCheckTimer.Elapsed += new ElapsedEventHandler(_lyncHangCheckTimer_Elapsed);
        }

        /// <summary>
        /// Runs on a thread-pool thread 15 seconds after a SigningOut state change. Stopping the
        /// timer first makes it fire once per start. A main window that is still found means Lync
        /// is running normally, so nothing is killed.
        /// </summary>
        void _lyncHangCheckTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _lyncHangCheckTimer.Stop();
            IntPtr lyncMainHwnd = Win32Helper.FindWindow("CommunicatorMainWindowClass", null);
            if (lyncMainHwnd != IntPtr.Zero)
                return;
            var lyncProcs = Process.GetProcessesByName(_clientModel.ProcName).Where(t => t.SessionId == Process.GetCurrentProcess().SessionId);
            if (lyncProcs != null && lyncProcs.Count() > 0)
            {
                // Only this session's client is killed; with several, the earliest started one.
                var lyncProc = lyncProcs.OrderBy(t => t.StartTime).First();
                if (lyncProc != null)
                {
                    Logging.LogMgr.LogMessage("---- Kill lync process after it hung up 15 seconds! ----");
                    lyncProc.Kill();
                }
            }
        }

        public static LyncClientManager Instance
        {
            get { return _instance; }
        }
        #endregion
        #region Properties

        private LyncClientModel _clientModel = new LyncClientModel();
        public LyncClientModel ClientModel
        {
            get
            {
                return _clientModel;
            }

            private set
            {
                _clientModel = value;
                OnPropertyChanged("ClientModel");
            }
        }

        void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        #region LyncManager
        public void Initialize()
        {
            //Start a Msg receive window to receive msg from HookProxy
            PluginMsgReceiveWnd = new MsgHookWnd();
            PluginMsgReceiveWnd.Show();
            Thread lyncProcessMonitorThread = new Thread(MonitorLyncProcess);
            // A background thread does not keep the process alive, so the endless polling loop
            // does not hold up shutdown.
            lyncProcessMonitorThread.IsBackground = true;
            lyncProcessMonitorThread.Start();
        }

        private IntPtr _lyncLangInstance = IntPtr.Zero;
        private IntPtr _lyncExeInstance = IntPtr.Zero;
        public MsgHookWnd PluginMsgReceiveWnd;
        public event Action LyncSignedIn;
        public event Action LyncSignedOut;
        public Microsoft.Lync.Model.LyncClient LyncClientObject;

        /// <summary>
        /// Polls every second until the Lync process is gone or an exception occurs; the try
        /// encloses the whole loop, so any exception ends monitoring for good. Each
        /// Dispatcher.Invoke blocks this thread until the UI thread has run the action, so client
        /// setup and teardown run on the UI thread and finish before the next poll.
        /// </summary>
        void MonitorLyncProcess()
        {
            try
            {
                while (true)
                {
                    IntPtr lyncMainWnd = Win32Helper.FindWindow("CommunicatorMainWindowClass", null); //CommunicatorMainWindowClass
                    if (lyncMainWnd != IntPtr.Zero)
                    {
                        // A client whose state is Invalid is replaced, so a client that has gone
                        // Invalid while the window is still present gets a new object on the next
                        // poll.
                        if (LyncClientObject == null || (LyncClientObject != null && LyncClientObject.State == ClientState.Invalid))
                        {
                            App.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                Logging.LogMgr.LogMessage("Start to initialize Lync client instance.");
                                InitializeLyncClientObject();
                                if (LyncClientObject != null)
                                {
                                    // The window is hooked only after a client was obtained; if
                                    // initialization threw, the next poll tries again.
                                    MsgHookWnd.HookLync(lyncMainWnd);

                                }
                            }));
                        }
                    }
                    else
                    {
                        App.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (LyncClientObject != null)
                            {
                                MsgHookWnd.UnHookLync();
                                this.UnregLyncClientEvent();
                                LyncClientObject = null;
                            }
                        }));

                        // With no window but a process still present, for example while Lync
                        // starts, the loop keeps polling.
                        var lyncSelfProc = Process.GetProcessesByName(ClientModel.ProcName).Where(t => t.SessionId == Process.GetCurrentProcess().SessionId);
                        if (lyncSelfProc.Count() <= 0)
                        {
                            //Process lync and addon communicator dismatch issue: Lync has exit, Addon not exit
                            App.Current.Dispatcher.BeginInvoke(new Action(() => 
                            {
                                // This session's HookProxy is killed before shutdown, and only the
                                // first match.
                                var hookProxy = Process.GetProcessesByName("HookProxy").Where(t => t.SessionId == Process.GetCurrentProcess().SessionId).ToArray();
                                if (hookProxy.Length > 0)
                                    hookProxy[0].Kill();

                                App.Current.Shutdown();
                                Logging.LogMgr.LogMessage("Exit for no lync there!");
                            }));
                            break;
                        }
                    }
                    Thread.Sleep(1000);
                }
            }
            catch (Exception e)
            {
                LogMgr.LogException(e);
            }
        }

        /// <summary>
        /// Runs on the UI thread, as MonitorLyncProcess arranges. Old handlers are removed before
        /// the client is fetched again, so no event is handled twice. A client that is already
        /// signed in raises LyncSignedIn here synchronously, because its StateChanged handler is
        /// registered only afterwards.
        /// </summary>
        void InitializeLyncClientObject()
        {
            try
            {
                if (LyncClientObject != null)
                {
                    UnregLyncClientEvent();
                }

                LyncClientObject = LyncClient.GetClient();
                ClientModel.LyncState = LyncClientObject.State;
                if (LyncClientObject.State != ClientState.Invalid)
                {
                    if (LyncClientObject.State == ClientState.SignedIn)
                    {
                        App.ShowSplashWindow();
                        ClientModel.LyncSignInAddr = LyncClientObject.Uri;
                        if (LyncSignedIn != null)
                            LyncSignedIn();
                    }

                    RegLyncClientEvent();
                }

                OnPropertyChanged("ClientModel");
            }
            catch (Exception e)
            {
                LyncClientObject = null;
                LogMgr.LogException(e, "Init lync client Failed!");
                // _lastClientExceptionTime starts at DateTime.MinValue, so the first failure only
                // records its time; failures at 0 s and 3 s are 3 seconds apart, under 5, so the
                // second one shuts the add-on down.
                DateTime now = DateTime.Now;
                if ((now - _lastClientExceptionTime).TotalSeconds < 5)
                {
                    Logging.LogMgr.LogError("Initialize LyncClientObject encounter 2 exception with in 5 seconds, so exit this Addon and wait for restart..........");
                    App.Current.Shutdown();
                }
                _lastClientExceptionTime = now;
            }
        }

        void RegLyncClientEvent()
        {
            LyncClientObject.ConversationManager.ConversationAdded += new EventHandler<ConversationManagerEventArgs>(LyncConversationManager.Instance.LyncConversationAdded);
            LyncClientObject.ConversationManager.ConversationRemoved += new EventHandler<ConversationManagerEventArgs>(LyncConversationManager.Instance.LyncConversationRemoved);
            LyncClientObject.StateChanged += new EventHandler<ClientStateChangedEventArgs>(LyncClientObject_StateChanged);
        }

        /// <summary>
        /// Removing handlers through new delegate instances works because delegates compare equal
        /// when target and method match. Failures are only logged, so teardown goes on and
        /// LyncClientObject can still be cleared.
        /// </summary>
        void UnregLyncClientEvent()
        {
            try
            {
                LyncClientObject.ConversationManager.ConversationAdded -= new EventHandler<ConversationManagerEventArgs>(LyncConversationManager.Instance.LyncConversationAdded);
                LyncClientObject.ConversationManager.ConversationRemoved -= new EventHandler<ConversationManagerEventArgs>(LyncConversationManager.Instance.LyncConversationRemoved);
                LyncClientObject.StateChanged -= new EventHandler<ClientStateChangedEventArgs>(LyncClientObject_StateChanged);
            }
            catch (Exception e)
            {
                LogMgr.LogException(e);
            }
        }

        /// <summary>
        /// Conversations still open at SignedOut cause that sign-out to be ignored, and the flag
        /// then swallows exactly the next SignedIn, so subscribers see neither. Subscribers are
        /// started one by one with BeginInvoke, so they run on thread-pool threads, do not block
        /// the Lync event, and one throwing handler does not stop the others.
        /// </summary>
        void LyncClientObject_StateChanged(object sender, ClientStateChangedEventArgs e)
        {
            Logging.LogMgr.LogMessage("On LyncClient status: " + e.OldState + " ---> " + e.NewState);
            ClientModel.LyncState = e.NewState;
            if (e.NewState == ClientState.SignedIn)
            {
                // Messages are cleared on every sign-in, the ignored one included.
                GlobalMessageManager.Instance.ClearAll();
                if (_lyncSignoutWithConversationAlive)
                {
                    LogMgr.LogMessage("Find the last Lync signout with conversation still exist. So ignore this signin");
                    _lyncSignoutWithConversationAlive = false;
                    return;
                }
                ClientModel.LyncSignInAddr = LyncClientObject.Uri;
                if (LyncSignedIn != null)
                {
                    App.ShowSplashWindow();
                    foreach (Action a in LyncSignedIn.GetInvocationList())
                    {
                        a.BeginInvoke(null, null);
                    }
                }
            }
            else if (e.NewState == ClientState.SigningOut)
            {
                App.CloseSplashWindow();
                Logging.LogMgr.LogMessage("Clear all privous error messages.");
                GlobalMessageManager.Instance.ClearAll();
                // Arms the hang check: if no main window is found 15 seconds later, the process is
                // killed.
                _lyncHangCheckTimer.Start();
            }
            else if (e.NewState == ClientState.SignedOut)
            {
                int convTotalCounter = LyncClientObject.ConversationManager.Conversations.Count;
                if (convTotalCounter > 0)
                {
                    _lyncSignoutWithConversationAlive = true;
                    Logging.LogMgr.LogMessage("Lync signout with conversation still exist. So ignore this signout and the next 1 signin.");
                    return;
                }
                if (LyncSignedOut != null)
                {
                    foreach (Action a in LyncSignedOut.GetInvocationList())
                    {
                        a.BeginInvoke(null, null);
                    }
                }
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        private DateTime _lastClientExceptionTime;
        private bool _lyncSignoutWithConversationAlive = false;

        /// <summary>
        /// Read from the registry under ClientModel.RootRegKey and cached once positive. Lync 2013
        /// mode reads CurrentUILanguage, otherwise Language, and a missing value name yields 1033.
        /// A value that is not a whole number makes int.Parse throw.
        /// </summary>
        public int LyncClientLanguage
        {
            get
            {
                if (this._lyncCurrentLang <= 0)
                {
                    this._lyncCurrentLang = int.Parse(Registry.GetValue(_clientModel.RootRegKey, App.IsLync2013Mode ? "CurrentUILanguage" : "Language", "1033").ToString());
                }
                return this._lyncCurrentLang;
            }
        }
        private int _lyncCurrentLang;
        private System.Timers.Timer _lyncHangCheckTimer = new System.Timers.Timer(15000);
    }
}
