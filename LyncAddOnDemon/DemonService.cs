/*
 * Runs as a Windows service that keeps one add-on process (plus a 64-bit hook proxy) alive in the
 * user session of the earliest-started chat client, and stops add-ons in every other session. A
 * non-repeating 3 s timer drives everything: each tick finds the client processes and sets
 * LyncVersion, checks that the add-on executable exists, and stops add-ons outside the active
 * session. It then runs a heartbeat check on the add-on inside the active session, or launches one
 * there if none runs. The tick re-arms itself only while the service is running. The heartbeat
 * uses a machine-wide named event created in OnStart: the add-on sets it, and the service polls
 * and resets it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Timers;

using Logging;
using Microsoft.Win32;
namespace LyncAddOnDemon
{
    public class DemonService : ServiceBase
    {
        const string LYNCADDON_REG_MAIN_KEY = @"HKEY_LOCAL_MACHINE\Software\Dratavia\RealPresence CSS\LyncAddOn";
        const string LYNCADDON_REG_LOCATION_KEY = "AppLocation";
        const string LYNCADDON_REG_TIMEOUT_KEY = "AddonTimeout";
        const string LYNCADDON_REG_FOLDER_KEY = "Folder";
        const string ADDON_2010_NAME = "LyncAddOn";
        const string ADDON_2013_NAME = "LyncAddOn2013";
        const string LYNC_HOOK_NAME_64 = "HookProxy";
        /// <summary>
        /// In seconds; used when the registry timeout is missing, unparsable, zero or negative.
        /// </summary>
        const int DEFAULT_ADDON_TIMEOUT = 30;

        /// <summary>
        /// Fires after 3000 ms; AutoReset is turned off in the constructor and the handler re-arms
        /// it, so ticks never overlap even when one tick blocks on several 4 s waits.
        /// </summary>
        private System.Timers.Timer _timerMonitorLyncProcess = new System.Timers.Timer(3000);
        /// <summary>
        /// Starts true so nothing re-arms the timer before OnStart; the tick reads it to decide
        /// whether to schedule the next one.
        /// </summary>
        private bool _serviceStoped = true;

        private string _plugin2010ExeFile;
        private string _plugin2013ExeFile;
        private string _lyncHook64ExeFile;

        private EventWaitHandle _addonOKEvent;
        /// <summary>
        /// Start of the current heartbeat window; moved forward on each confirmed heartbeat and on
        /// each add-on launch.
        /// </summary>
        private DateTime _lastCheckTime = DateTime.Now;
        /// <summary>
        /// Zero means not yet loaded; GetAddonTimeout never returns zero, so the tick reads the
        /// registry value only once per service run.
        /// </summary>
        private int _addonTimeout;

        private System.ComponentModel.IContainer components = null;

        public DemonService()
        {
            InitializeComponent();
            // The paths stay null if the registry folder is not yet written; PluginInstalled
            // retries the lookup on each tick.
            GetPluginExeFile();
            _timerMonitorLyncProcess.AutoReset = false;
            _timerMonitorLyncProcess.Elapsed += new ElapsedEventHandler(_timerMonitorLyncProcess_Elapsed);
        }



        private void GetPluginExeFile()
        {
            // A missing value yields the "" default, which leaves all three paths unset.
            string folder = (string)Registry.GetValue(LYNCADDON_REG_MAIN_KEY, LYNCADDON_REG_FOLDER_KEY, "");

            if (!string.IsNullOrEmpty(folder))
            {
                // The folder is joined to the file name without adding a separator, so the
                // registry value must end with one.
                _plugin2010ExeFile = folder + "LyncAddOn.exe";
                _plugin2013ExeFile = folder + "LyncAddOn2013.exe";
                _lyncHook64ExeFile = folder + "HookProxy.exe";
            }
        }
        private int GetAddonTimeout()
        {
            int timeout = DEFAULT_ADDON_TIMEOUT;
            try
            {
                // A null default lets a missing value fail both type tests below and keep the
                // default.
                object timeoutInRegistry = Registry.GetValue(LYNCADDON_REG_MAIN_KEY, LYNCADDON_REG_TIMEOUT_KEY, null);

                // Type of the value in registry is "REG_SZ", is string
                if (timeoutInRegistry is string)
                    int.TryParse((string)timeoutInRegistry, out timeout);
                // Type of the value in registry is "REG_DWORD", is Int32
                else if (timeoutInRegistry is Int32)
                    timeout = (Int32)timeoutInRegistry;

                // if the value in registry is not valid, then use the default timeout value
                if (timeout <= 0)
                    timeout = DEFAULT_ADDON_TIMEOUT;

                LogMgr.LogMessage("AddonTimeout: " + timeout);
            }
            catch (Exception e)
            {
                LogMgr.LogException(e);
            }
            // Examples: REG_SZ "abc" fails TryParse, which sets timeout to 0, so it becomes 30;
            // REG_DWORD 45 gives 45; -5 gives 30.
            return timeout;
        }
        private void _timerMonitorLyncProcess_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Must run first: it sets LyncVersion, which PluginInstalled, GetPluginProcess and the
            // launch step read.
            Process[] lyncProcesses = GetLyncProcess();
            // On a missing executable PluginInstalled has already restarted the timer, so
            // returning here keeps monitoring alive.
            if (!PluginInstalled())
                return;

            if (_addonTimeout == 0)
                _addonTimeout = GetAddonTimeout();

            Process[] pluginProcesses = GetPluginProcess();
            Process activeLyncProcess = null;
            bool bRunningPlugin = false;
            // -1 matches no real session, so with no client running every add-on takes the kill
            // branch and nothing is launched.
            int activeSessionId = -1;
            if (lyncProcesses.Length > 0)
            {
                // With clients in several sessions, the earliest started wins. Example: clients in
                // sessions 1 and 2, where the one in session 2 started first, so add-ons in
                // session 1 are stopped.
                activeLyncProcess = lyncProcesses.OrderBy(t => t.StartTime).First();
                activeSessionId = activeLyncProcess.SessionId;
            }

            foreach (Process proc in pluginProcesses)
            {
                if (proc.SessionId == activeSessionId)
                {
                    bRunningPlugin = true;

                    CheckAddonOK(proc);
                }
                else
                {
                    // Gives an add-on in another session 4 s to exit on its own before it is
                    // killed; each such add-on can lengthen the tick by up to 4 s.
                    if (!proc.WaitForExit(4000))
                    {
                        // An add-on that exits just before the kill makes Kill throw; the tick
                        // must still reach the restart at its end.
                        try
                        {
                            proc.Kill();
                            LogMgr.LogMessage("Wait for 4 seconds, and kill the Addon.");
                        }
                        catch (Exception ex)
                        {
                            LogMgr.LogException(ex, "Kill Addon error.");
                        }
                    }
                    else
                    {
                        LogMgr.LogMessage("Addon exit automatically with in Session: " + proc.SessionId);
                    }
                }

            }

            if (Environment.Is64BitOperatingSystem)
            {
                // Hook proxies outside the active session are killed at once, without a grace
                // period.
                Process[] hookProxy = Process.GetProcessesByName(LYNC_HOOK_NAME_64);
                foreach (Process proc in hookProxy)
                {
                    if (proc.SessionId != activeSessionId)
                    {
                        try
                        {
                            proc.Kill();
                        }
                        catch (Exception ex)
                        {
                            LogMgr.LogException(ex, "Kill HookProxy error.");
                        }
                    }
                    proc.Dispose();
                }
            }

            // Launches only when a client runs and no add-on was found in its session;
            // ProcessHelper starts both executables inside that user session.
            if (activeSessionId > -1 && !bRunningPlugin)
            {
                LogMgr.LogMessage("The running Lync version: " + LyncVersion);
                LogMgr.LogMessage("Start Addon with in Session: " + activeSessionId);
                // Any LyncVersion other than "2010" picks the 2013 add-on; here it is "2010" or
                // "2013", because a session was found.
                string exePath = LyncVersion.Equals("2010") ? _plugin2010ExeFile : _plugin2013ExeFile;
                ProcessHelper.StartProcess(activeSessionId, exePath, "",  Path.GetDirectoryName(exePath));

                if (Environment.Is64BitOperatingSystem)
                    ProcessHelper.StartProcess(activeSessionId, _lyncHook64ExeFile, "",  Path.GetDirectoryName(_lyncHook64ExeFile));
                // Restarting the window at launch gives the new add-on the full timeout before its
                // first check.
                _lastCheckTime = DateTime.Now;
            }


            foreach (Process proc in lyncProcesses.Concat(pluginProcesses))
                proc.Dispose();

            // Re-arms only while running; after OnStop the chain of ticks ends.
            if (!_serviceStoped)
                _timerMonitorLyncProcess.Start();
        }

        /// <summary>
        /// Tries the 2010 process name first and uses the 2013 name only when none is found, so if
        /// both kinds run, only the 2010 ones are returned.
        /// </summary>
        private Process[] GetLyncProcess()
        {
            LyncVersion = string.Empty;
            Process[] lyncProcesses = Process.GetProcessesByName("communicator");
            if (lyncProcesses.Count() > 0)
            {
                LyncVersion = "2010";
            }
            else
            {
                lyncProcesses = Process.GetProcessesByName("lync");
                if (lyncProcesses.Count() > 0)
                {
                    LyncVersion = "2013";
                }
            }

            return lyncProcesses;
        }


        private Process[] GetPluginProcess()
        {
            Process[] pluginProcesses = null;
            if (LyncVersion.Equals("2010"))
            {
                pluginProcesses = Process.GetProcessesByName(ADDON_2010_NAME);
            }
            else if (LyncVersion.Equals("2013"))
            {
                pluginProcesses = Process.GetProcessesByName(ADDON_2013_NAME);
            }
            else
            {
                // With no client detected, add-ons of both versions are collected, so the tick can
                // stop all of them.
                Process[] plugin2010Processes = Process.GetProcessesByName(ADDON_2010_NAME);
                Process[] plugin2013Processes = Process.GetProcessesByName(ADDON_2013_NAME);
                pluginProcesses = new Process[plugin2010Processes.Length + plugin2013Processes.Length];
                Array.Copy(plugin2010Processes, 0, pluginProcesses, 0, plugin2010Processes.Length);
                Array.Copy(plugin2013Processes, 0, pluginProcesses, plugin2010Processes.Length, plugin2013Processes.Length);
            }
            return pluginProcesses;
        }

        private string LyncVersion { get; set; }

        private bool PluginInstalled()
        {
            // Retries the registry lookup, so a folder value written after service start is picked
            // up.
            if(string.IsNullOrEmpty(_plugin2010ExeFile) || string.IsNullOrEmpty(_plugin2013ExeFile))
                GetPluginExeFile();

            if (LyncVersion.Equals("2010"))
            {
                if (string.IsNullOrEmpty(_plugin2010ExeFile) || !File.Exists(_plugin2010ExeFile))
                {
                    LogMgr.LogError("Cant find \"LyncAddOn.exe\", path: " + _plugin2010ExeFile);
                    // The timer does not auto-repeat and the tick returns right after this, so
                    // restarting it here keeps the loop going.
                    _timerMonitorLyncProcess.Start();
                    return false;
                }
            }
            else if (LyncVersion.Equals("2013"))
            {
                if (string.IsNullOrEmpty(_plugin2013ExeFile) || !File.Exists(_plugin2013ExeFile))
                {
                    LogMgr.LogError("Cant find \"LyncAddOn2013.exe\", path: " + _plugin2013ExeFile);
                    _timerMonitorLyncProcess.Start();
                    return false;
                }
            }
            // With no client running (empty LyncVersion), no file is checked; the tick then only
            // stops add-ons.
            return true;
        }

        /// <summary>
        /// Heartbeat check. The add-on sets the shared event, and after _addonTimeout seconds the
        /// service tests it and then resets it. With a 30 s timeout, an event that stays unset for
        /// more than 30 s since the last check gets the add-on killed on the next 3 s tick.
        /// </summary>
        private void CheckAddonOK(Process addonProcess)
        {
            // With no event (creation failed or service stopped), no heartbeat is checked and the
            // add-on is never killed for silence.
            if (_addonOKEvent == null)
                return;

            DateTime now = DateTime.Now;
            try
            {
                if ((now - _lastCheckTime).TotalSeconds > _addonTimeout)
                {
                    // WaitOne(0) polls without blocking; the event is manual-reset, so a signal
                    // set at any time in the window stays set until the Reset below.
                    if (_addonOKEvent.WaitOne(0))
                    {
                        _lastCheckTime = now;
                        _addonOKEvent.Reset();

                        LogMgr.LogMessage("LyncAddon is alive!....", LogLevel.Debug);
                    }
                    else
                    {
                        LogMgr.LogMessage(string.Format("....LyncAddon no responding morethan {0} seconds, will be killed!....", _addonTimeout));
                        // _lastCheckTime is not advanced, so a later tick finds no add-on in the
                        // session and relaunches it, which resets the window; a failing Kill is
                        // caught below.
                        addonProcess.Kill();
                    }
                }
            }
            catch (Exception e)
            {
                LogMgr.LogException(e, "CheckAddonOk error.");
            }
        }

        private void CreateAddonOKSyncEvent()
        {
            // Everyone is granted Synchronize and Modify, so add-ons running under user accounts
            // in other sessions can open, set and wait on the event.
            SecurityIdentifier identity = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            EventWaitHandleSecurity security = new EventWaitHandleSecurity();
            EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(identity,
                                                  EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify,
                                                  AccessControlType.Allow);
            security.AddAccessRule(rule);
            try
            {
                bool newCreate = false;
                // The Global\ prefix puts the name in the machine-wide namespace shared across
                // sessions; if the event already exists it is opened instead and newCreate is
                // false.
                _addonOKEvent = new EventWaitHandle(false,
                                                      EventResetMode.ManualReset,
                                                       "Global\\IsLyncAddonAlive", out newCreate, security);

                if (_addonOKEvent != null)
                {
                    LogMgr.LogMessage("Create IsLyncAddonAlive synchronize Event succeed!");
                }
                else
                {
                    LogMgr.LogMessage("Create IsLyncAddonAlive synchronize Event failed!");
                }
            }
            catch (Exception e)
            {
                // On failure _addonOKEvent stays null and heartbeat checks are skipped.
                LogMgr.LogException(e, "CreateAddonOKSyncEvent error:");
            }
        }

        protected override void OnStart(string[] args)
        {
            LogMgr.LogMessage("Start services...");
            // Created before the first tick so that CheckAddonOK can use it.
            CreateAddonOKSyncEvent();
            _serviceStoped = false;
            _timerMonitorLyncProcess.Start();
        }



        protected override void OnStop()
        {
            if (_addonOKEvent != null)
            {
                _addonOKEvent.Close();
                _addonOKEvent = null;
                LogMgr.LogMessage("IsLyncAddonAlive synchronize Event closed!");
            }

            
            LogMgr.LogMessage("Stop services!");
            // The timer is not stopped; a tick already scheduled still runs once, but it then does
            // not re-arm.
            _serviceStoped = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ServiceName must match the name ProjectInstaller registers for this service.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "Dratavia RealPresence Content Addon for Lync Service";
            this.AutoLog = true;
        }
    }
}
