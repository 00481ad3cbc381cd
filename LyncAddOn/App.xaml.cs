/*
 * Bootstraps the add-on process. The static constructor redirects the log file, picks Lync 2010 or
 * 2013 mode from the app domain's friendly name, and hooks assembly resolution so the two Lync
 * assemblies load from a mode-specific libs folder. The instance constructor starts a five-second
 * timer that signals a named global event. Startup exits if another copy runs in the same session,
 * then wires message-list changes to the tray icon and balloon, loads localized strings, and
 * initializes the Lync client and view managers in that order. The splash helpers move themselves
 * onto the dispatcher thread, and the configuration is opened lazily from a per-user copy.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;
using Logging;
using LyncAddOn.Manager;
using LyncAddOn.View;
using System.Reflection;
using System.Xml;
using System.Globalization;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Threading;
using System.Windows.Resources;
using System.Windows.Threading;
using LyncAddOn.Constant;
using Microsoft.Lync.Model;
using System.Collections.Specialized;
using System.Windows.Controls;

namespace LyncAddOn
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The tray icon, balloon and messages window stay null until the first message-list change
        /// builds them in InitialGlobalMessagesTrayIcon.
        /// </summary>
        private System.Windows.Forms.NotifyIcon _globalMessagesIcon;
        private GlobalMessages _globalMessagesWnd;
        private NotfiyBalloon _notifyBalloon;
        private LoadingSplash _splashWnd;


        /// <summary>
        /// Filled on first read of AppConfig and reused after that.
        /// </summary>
        private static Configuration _appConfig;
        /// <summary>
        /// Created during field initialization, so it ticks on the dispatcher of the thread that
        /// constructs App.
        /// </summary>
        private DispatcherTimer _demonSyncTimer = new DispatcherTimer();

        /// <summary>
        /// Set once in the static constructor, and read by the assembly resolver and the startup
        /// log.
        /// </summary>
        public static bool IsLync2013Mode { get; private set; }

        static App()
        {
            // Custom Log file path
            var lyncAddOnLogPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\RealPresence CSS\\log\\lyncaddon.log";
            // Done in the static constructor so the new path is in place before any instance code
            // logs.
            LogMgr.ChangeDefaultFilePath("DefaultFileAppender", lyncAddOnLogPath);

            // Judge current work mode
            IsLync2013Mode = AppDomain.CurrentDomain.FriendlyName.StartsWith("LyncAddOn2013");


            // Hooked only after IsLync2013Mode is set, because the handler reads it to choose the
            // lync2013 or lync2010 folder.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        /// <summary>
        /// Resolves only names that match an assembly this one references and that equal one of the
        /// two Lync constants. Example: in 2013 mode, a request for LYNC_MODEL_ASSEMBLY maps to
        /// BaseDirectory + "libs\lync2013\" + name + ".dll".
        /// </summary>
        static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string specifiedDllFile = "";
            // Keeps the simple name, the text before the first comma of the full display name, or
            // the whole name when it has none.
            string assemblyName = args.Name.Split(',')[0];

            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            AssemblyName[] referencedAssemblies = executingAssembly.GetReferencedAssemblies();
            foreach (AssemblyName referencedAssembly in referencedAssemblies)
            {
                // Compares the text before the first comma of each referenced full name with the
                // requested simple name.
                if (referencedAssembly.FullName.Substring(0, referencedAssembly.FullName.IndexOf(",")) == assemblyName)
                {
                    if (!assemblyName.Equals(StringConstant.LYNC_MODEL_ASSEMBLY) && !assemblyName.Equals(StringConstant.LYNC_UC_ASSEMBLY))
                    {
                        // A matching reference that is not one of the two Lync assemblies stops
                        // the search with an empty path, so the resolver declines.
                        break;
                    }

                    specifiedDllFile = AppDomain.CurrentDomain.BaseDirectory + "libs\\" + (IsLync2013Mode ? "lync2013" : "lync2010") + "\\" + assemblyName + ".dll";
                    break;
                }
            }

            // Returning null tells the runtime this handler did not resolve the assembly.
            if (string.IsNullOrEmpty(specifiedDllFile))
            {
                return null;
            }

            return Assembly.LoadFrom(specifiedDllFile);
        }


        /// <summary>
        /// Registers the crash logger and starts the keep-alive signalling as soon as the
        /// application object exists.
        /// </summary>
        public App()
        {
            // Log unhandled exceptions of the app domain.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Signal LyncAddon service every five seconds
            _demonSyncTimer.Interval = new TimeSpan(0, 0, 5);
            _demonSyncTimer.Tick += _demonSyncTimer_Tick;
            // The direct call below sends the first signal at once instead of five seconds later.
            _demonSyncTimer.Start();

            // Start first time.
            _demonSyncTimer_Tick(null, null);
            
        }


        /// <summary>
        /// Each tick opens the named event with Modify rights, which Set needs, signals it and
        /// disposes it, so no handle is held between ticks. The Global prefix places the event in
        /// the namespace shared across sessions. When the event does not exist yet, OpenExisting
        /// throws WaitHandleCannotBeOpenedException, which is logged, and later ticks try again.
        /// </summary>
        void _demonSyncTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                var si = EventWaitHandle.OpenExisting("Global\\IsLyncAddonAlive", EventWaitHandleRights.Modify);
                if (si == null)
                {
                    return;
                }

                si.Set();
                si.Dispose();
                LogMgr.LogMessage("----Set Addon sync Event----");
            }
            catch (WaitHandleCannotBeOpenedException we)
            {
                LogMgr.LogMessage("WaitHandleCannotBeOpenedException, ----Demon Service maybe not startup.----");
                LogMgr.LogException(we);
            }
            catch (Exception ex)
            {
                LogMgr.LogException(ex, "SyncEvent set error.");
            }
        }

        /// <summary>
        /// Logs process statistics before the exception. That step has its own try block, so a
        /// failure while reading them cannot stop the exception itself from being logged. The sizes
        /// are divided by 1024, so a 52428800-byte working set logs as WorkSet=51200KB.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Add current process information.
            try
            {
                Process currentProc = System.Diagnostics.Process.GetCurrentProcess();
                if (currentProc != null)
                {
                    LogMgr.LogMessage(string.Format(@"-----Current Process info: ----
		 WorkSet={0:D}KB, VirtualSize={1:D}KB, PrivateSize={2:D}KB,
		 Threads={3:D}, Handles={4:D}, Responding={5}.",
                       currentProc.WorkingSet64 / 1024,
                       currentProc.VirtualMemorySize64 / 1024,
                       currentProc.PrivateMemorySize64 / 1024,
                       currentProc.Threads.Count,
                       currentProc.HandleCount,
                       currentProc.Responding));
                }
            }
            catch (Exception ex)
            {
                LogMgr.LogException(ex);
            }

            LogMgr.LogException((Exception)e.ExceptionObject, "Unhandled Appdomain Exception: --- ");
        }

        /// <summary>
        /// On first read it is created by InitalConfigFile, and the same instance is returned after
        /// that.
        /// </summary>
        public static Configuration AppConfig
        {
            get
            {
                if (_appConfig == null)
                {
                    _appConfig = InitalConfigFile();
                }

                return _appConfig;
            }
        }

        /// <summary>
        /// When called off the UI thread, it queues itself with BeginInvoke and returns at once, so
        /// the window appears asynchronously. Any existing splash is closed first so the field
        /// tracks one window. Creation is tried twice, and a second failure shows an error box
        /// titled with the SIMPLE_CSS_NAME resource.
        /// </summary>
        public static void ShowSplashWindow()
        {

            if (Current.Dispatcher.Thread.ManagedThreadId != System.Threading.Thread.CurrentThread.ManagedThreadId)
            {
                Current.Dispatcher.BeginInvoke(new Action(ShowSplashWindow));
                return;
            }

            var thisApp = (App) Current;

            if (thisApp._splashWnd != null)
            {
                thisApp._splashWnd.Close();
            }

            //create the LoadingSplash window
            try
            {
                thisApp._splashWnd = new LoadingSplash();
                thisApp._splashWnd.Show();
                LogMgr.LogMessage("Show Progress Bar...");
                
            }
            catch (Exception ex)
            {
                LogMgr.LogException(ex, "Show Program list fail 1 time!");
                try
                {
                    thisApp._splashWnd = new LoadingSplash();
                    thisApp._splashWnd.Show();
                }
                catch (Exception ex2)
                {
                    string comTitle = Application.Current.Resources["SIMPLE_CSS_NAME"] as string;
                    LogMgr.LogException(ex2, "Show Program list fail 2 times!!!");
                    MessageBox.Show("Show the LoadingSplash window encounter an error. " +
                        "\nPlease retry or contact your administrator!", comTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }


        /// <summary>
        /// Uses the same dispatcher hand-off as ShowSplashWindow. Clearing the field afterwards
        /// makes a repeated call do nothing.
        /// </summary>
        public static void CloseSplashWindow()
        {
            if (Current.Dispatcher.Thread.ManagedThreadId != System.Threading.Thread.CurrentThread.ManagedThreadId)
            {
                Current.Dispatcher.BeginInvoke(new Action(CloseSplashWindow));
                return;
            }

            var thisApp = (App) Current;

            if (thisApp._splashWnd != null)
            {
                LogMgr.LogMessage("Close Progress Bar...");
                thisApp._splashWnd.Close();
                thisApp._splashWnd = null;
            }
        }



        private void Application_Startup(object sender, StartupEventArgs e)
        {
            LogMgr.LogMessage(".................................... LyncAddOn starting .................................... ");
            LogMgr.LogMessage(
                ".................................... Version: " +
                Assembly.GetEntryAssembly().GetName().Version + " .................................... ");
            LogMgr.LogMessage(
                ".................................... Lync version: " +(IsLync2013Mode?"2013": "2010") +" ........................................");

            LogMgr.LogMessage(
                 ".................................... OS: " + (Environment.Is64BitOperatingSystem ? "64" : "32") + " Bit ........................................");

            // If the app is already running in this session, exit.
            Process[] processes = Process.GetProcessesByName("LyncAddOn");
            // The count includes this process, so more than one means another copy runs in this
            // session. Copies in other sessions are not counted.
            if (processes.Count(t => t.SessionId == Process.GetCurrentProcess().SessionId) > 1)
            {
                LogMgr.LogMessage("LyncAddOn already exists!");
                Current.Shutdown();
                return;
            }

            // Subscribed before the managers initialize, so messages added during their setup
            // already reach the tray UI.
            GlobalMessageManager.Instance.MessageList.CollectionChanged += OnMessageList_CollectionChanged;
            LogMgr.LogMessage("LyncAddOn error messages notifying initialized.");

            // Localized resources are merged before the view manager initializes.
            InitLocalizationResource();

            LyncClientManager.Instance.Initialize();
            LogMgr.LogMessage("LyncAddOn lync client manager initialized.");

            // The view manager receives this application's dispatcher.
            ViewManager.Instance.Initialize(Dispatcher);
            LogMgr.LogMessage("LyncAddOn view initialized. Starting completes!");
        }

        /// <summary>
        /// Uses a per-user copy under AppData\RealPresence CSS\config and copies it from the
        /// install folder when it is absent. Any failure, such as a missing source file, is logged
        /// and falls back to the executable's default configuration.
        /// </summary>
        private static Configuration InitalConfigFile()
        {
            try
            {
                var cfgFileFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                                "\\RealPresence CSS\\config\\";
                string cfgFile = Path.Combine(cfgFileFolder, "LyncAddOn.exe.config");

                if (!File.Exists(cfgFile))
                {
                    if (!Directory.Exists(cfgFileFolder))
                    {
                        Directory.CreateDirectory(cfgFileFolder);
                    }
                    // Seeded from the install folder, whatever the current working directory is.
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LyncAddOn.exe.config"), cfgFile);
                }

                ExeConfigurationFileMap exeConfigurationFileMap = new ExeConfigurationFileMap();
                exeConfigurationFileMap.ExeConfigFilename = cfgFile;

                return ConfigurationManager.OpenMappedExeConfiguration(exeConfigurationFileMap, ConfigurationUserLevel.None);
            }
            catch (Exception ex)
            {
                LogMgr.LogException(ex);
                return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            }
        }

        /// <summary>
        /// Builds the tray UI once. The icon is read from an embedded pack resource, and both a
        /// balloon click and an icon double-click show the messages window, which is bound to the
        /// shared message list. The icon is not made visible here; OnMessageList_CollectionChanged
        /// does that.
        /// </summary>
        private void InitialGlobalMessagesTrayIcon()
        {
            LogMgr.LogMessage("Initialize global message tray icon.");
            // Parse icon file from embedded resource
            var uri = new Uri("pack://application:,,,/Resource/Image/TrayError.ico");
            Stream iconStream = Application.GetResourceStream(uri).Stream;

            _globalMessagesIcon = new System.Windows.Forms.NotifyIcon();
            _globalMessagesIcon.Icon = new System.Drawing.Icon(iconStream);
            iconStream.Dispose();
            _notifyBalloon = new NotfiyBalloon();
            _notifyBalloon.TipClicked += OnGlobalMessagesIcon_DoubleClick;
            _globalMessagesIcon.Text = " Plugin Error List";

            _globalMessagesIcon.DoubleClick += OnGlobalMessagesIcon_DoubleClick;

            _globalMessagesWnd = new GlobalMessages();
            _globalMessagesWnd.DataContext = GlobalMessageManager.Instance.MessageList;
        }

        /// <summary>
        /// Only changes Visibility; the window is created once and reused.
        /// </summary>
        private void OnGlobalMessagesIcon_DoubleClick(object sender, EventArgs e)
        {
            _globalMessagesWnd.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The list may change on any thread, so Invoke runs the update synchronously on the UI
        /// dispatcher. An empty list hides the icon, window and balloon and closes the content
        /// session's login window. Otherwise the icon is shown, and only an Add action updates the
        /// balloon, using the first new item; removals that leave items keep the balloon as it is.
        /// </summary>
        private void OnMessageList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if(_notifyBalloon == null)
                {
                    InitialGlobalMessagesTrayIcon();
                }
                var msglist = (UserMessageList<UserMessage>)sender;
                if (msglist.Count <= 0)
                {
                    LogMgr.LogMessage("Error Message list is Empty. Error UI will closed.");
                    _globalMessagesIcon.Visible = false;
                    _globalMessagesWnd.Visibility = Visibility.Hidden;
                    _notifyBalloon.DataContext = null;
                    _notifyBalloon.HideBalloonTip();
                    ViewManager.Instance.GetContentSession().CloseLoginWnd();
                    return;
                }

                _globalMessagesIcon.Visible = true;
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    var newAddUsrMsg = (UserMessage) e.NewItems[0];
                    LogMgr.LogMessage("Begin Show Balloon tip. Message: " + newAddUsrMsg.MsgCode);
                    _notifyBalloon.DataContext = newAddUsrMsg;
                    _notifyBalloon.ShowBalloonTip(0);
                }
            }));
        }

        /// <summary>
        /// LyncClientLanguage is an integer language code, used here both as a CultureInfo
        /// identifier and, in LoadLyncString, as a hex key.
        /// </summary>
        private void InitLocalizationResource()
        {
            LogMgr.LogMessage("Init localization resources.");
            var currentLyncLang = new CultureInfo(LyncClientManager.Instance.LyncClientLanguage, false);
            LoadAddonLangFile(currentLyncLang.Name);

            LoadLyncString(LyncClientManager.Instance.LyncClientLanguage);
        }


        /// <summary>
        /// Replaces the entry at index 0, so App.xaml must already declare at least one merged
        /// dictionary, or the indexer throws.
        /// </summary>
        public void LoadAddonLangFile(string lang)
        {
            //load the default file
            var uri = new Uri("\\Resource\\Lang\\Lang_en-US.xaml", UriKind.Relative);
            ResourceDictionary resDic = Application.LoadComponent(uri) as ResourceDictionary;

            //replace the current localization file
            Application.Current.Resources.MergedDictionaries[0] = resDic;
        }

        /// <summary>
        /// Load Lync UI strings of specified language.
        /// </summary>
        /// <param name="lyncLangCode">Lync current UI language code.</param>
        private void LoadLyncString(int lyncLangCode)
        {
            // Format language code to 4 character hexadecimal string.
            var languageCodeHex = Convert.ToString(lyncLangCode, 16).PadLeft(4, '0').ToUpper();
            // For code 1033 the hex key is 0409, and 3082 gives 0C0A: hex digits, left-padded to
            // four and upper-cased to match the XML Code attribute.
            LogMgr.LogMessage("Lync current language Code: " + languageCodeHex);

            Uri uri = new Uri("/Resource/LyncMUIStrings.xml", UriKind.Relative);

            // Using current UI string as merged resource dictionary source.
            StreamResourceInfo info = Application.GetResourceStream(uri);

            XmlDocument doc = new XmlDocument();
            doc.Load(info.Stream);

            ResourceDictionary lyncStrDictionary = new ResourceDictionary();
            // Each matching StringItem adds its ID attribute as the key and its Value attribute as
            // the value. ResourceDictionary.Add throws on a key that already exists, so an ID may
            // not appear in both the Lync2010 and Lync2013 sections for one language.
            var nodes = doc.SelectNodes(string.Format("//Lync2010/Language[@Code='{0}']/StringItem", languageCodeHex));
            foreach (XmlNode node in nodes)
            {
                var paraName = node.Attributes["ID"].Value;
                var paravalue = node.Attributes["Value"].Value;
                lyncStrDictionary.Add(paraName, paravalue);
            }

            LogMgr.LogMessage("Added lync2010 resource strings, Count: " + lyncStrDictionary.Count);

            nodes = doc.SelectNodes(string.Format("//Lync2013/Language[@Code='{0}']/StringItem", languageCodeHex));
            foreach (XmlNode node in nodes)
            {
                var paraName = node.Attributes["ID"].Value;
                var paravalue = node.Attributes["Value"].Value;
                lyncStrDictionary.Add(paraName, paravalue);
            }

            LogMgr.LogMessage("Added both lync2010 and lync2013 resource strings, Count: " + lyncStrDictionary.Count);
            // Appended after the add-on's own dictionary; on duplicate keys WPF takes the value
            // from the later merged dictionary.
            Application.Current.Resources.MergedDictionaries.Add(lyncStrDictionary);
        }

        /// <summary>
        /// Disposing the NotifyIcon removes it from the notification area. The null check is needed
        /// because the icon exists only after the first message-list change.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (_globalMessagesIcon != null)
            {
                _globalMessagesIcon.Dispose();
            }
            LogMgr.LogMessage("LyncAddOn stoped! ...... ");
        }
    }
}
