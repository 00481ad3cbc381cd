using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ServiceProcess;

using Logging;

namespace LyncAddOnDemon
{
    /// <summary>
    /// The values are the service manager's SC_ACTION_TYPE values.
    /// </summary>
    public enum RecoverAction
    {
        None = 0,
        Restart = 1,
        Reboot = 2,
        RunCommand = 3
    }

    /// <summary>
    /// One recovery step: what the service manager does after a failure, and the delay in
    /// milliseconds before it does it.
    /// </summary>
    public class FailureAction
    {
        public FailureAction(RecoverAction type, int delay)
        {
            Type = type;
            Delay = delay;
        }

        public RecoverAction Type { get; private set; }

        public int Delay { get; private set; }
    }

    /// <summary>
    /// A service installer that also sets the service's recovery options and can start the
    /// service once the install is committed.
    /// </summary>
    public class ServiceInstallerEx : ServiceInstaller
    {
        const uint SC_MANAGER_ALL_ACCESS = 0xF003F;
        const uint SERVICE_ALL_ACCESS = 0xF01FF;
        const int SERVICE_CONFIG_FAILURE_ACTIONS = 2;

        [StructLayout(LayoutKind.Sequential)]
        struct SC_ACTION
        {
            public int Type;
            public int Delay;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct SERVICE_FAILURE_ACTIONS
        {
            public int dwResetPeriod;
            public string lpRebootMsg;
            public string lpCommand;
            public int cActions;
            public IntPtr lpsaActions;
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr OpenSCManager(string machineName, string databaseName, uint desiredAccess);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr OpenService(IntPtr scManager, string serviceName, uint desiredAccess);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool ChangeServiceConfig2(IntPtr service, int infoLevel, ref SERVICE_FAILURE_ACTIONS info);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool CloseServiceHandle(IntPtr handle);

        public ServiceInstallerEx()
        {
            FailureActions = new List<FailureAction>();
        }

        /// <summary>
        /// Seconds without failure after which the failure count is reset.
        /// </summary>
        public int FailCountResetTime { get; set; }

        public string FailRebootMsg { get; set; }

        public List<FailureAction> FailureActions { get; private set; }

        public bool StartOnInstall { get; set; }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            SetRecoveryOptions();

            if (StartOnInstall)
            {
                using (ServiceController controller = new ServiceController(ServiceName))
                {
                    controller.Start();
                }
            }
        }

        private void SetRecoveryOptions()
        {
            IntPtr scManager = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
            if (scManager == IntPtr.Zero)
                throw new Win32Exception();

            IntPtr service = IntPtr.Zero;
            int actionSize = Marshal.SizeOf(typeof(SC_ACTION));
            IntPtr actions = Marshal.AllocHGlobal(actionSize * Math.Max(FailureActions.Count, 1));
            try
            {
                service = OpenService(scManager, ServiceName, SERVICE_ALL_ACCESS);
                if (service == IntPtr.Zero)
                    throw new Win32Exception();

                for (int i = 0; i < FailureActions.Count; i++)
                {
                    SC_ACTION action = new SC_ACTION();
                    action.Type = (int)FailureActions[i].Type;
                    action.Delay = FailureActions[i].Delay;
                    Marshal.StructureToPtr(action, new IntPtr(actions.ToInt64() + i * actionSize), false);
                }

                SERVICE_FAILURE_ACTIONS failureActions = new SERVICE_FAILURE_ACTIONS();
                failureActions.dwResetPeriod = FailCountResetTime;
                failureActions.lpRebootMsg = FailRebootMsg;
                failureActions.lpCommand = null;
                failureActions.cActions = FailureActions.Count;
                failureActions.lpsaActions = actions;

                if (!ChangeServiceConfig2(service, SERVICE_CONFIG_FAILURE_ACTIONS, ref failureActions))
                    throw new Win32Exception();

                LogMgr.LogMessage("Recovery options set for service: " + ServiceName);
            }
            finally
            {
                Marshal.FreeHGlobal(actions);
                if (service != IntPtr.Zero)
                    CloseServiceHandle(service);
                CloseServiceHandle(scManager);
            }
        }
    }
}
