using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Logging;

namespace LyncAddOnDemon
{
    /// <summary>
    /// Starts a program inside a given user session. Failures are logged and reported by the
    /// return value, never thrown, so the monitor tick that calls it always goes on.
    /// </summary>
    public static class ProcessHelper
    {
        const uint MAXIMUM_ALLOWED = 0x02000000;
        const int SecurityIdentification = 1;
        const int TokenPrimary = 1;
        const uint NORMAL_PRIORITY_CLASS = 0x00000020;
        const uint CREATE_NEW_CONSOLE = 0x00000010;
        const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX;
            public int dwY;
            public int dwXSize;
            public int dwYSize;
            public int dwXCountChars;
            public int dwYCountChars;
            public int dwFillAttribute;
            public int dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        [DllImport("wtsapi32.dll", SetLastError = true)]
        static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, IntPtr tokenAttributes,
            int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("userenv.dll", SetLastError = true)]
        static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine,
            IntPtr processAttributes, IntPtr threadAttributes, bool inheritHandles, uint creationFlags,
            IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo,
            out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Starts exePath with args in workDir inside session sessionId. In the service's own
        /// session the program is started directly; in another one it is started on
        /// winsta0\default with the token of the user logged on there.
        /// </summary>
        public static bool StartProcess(int sessionId, string exePath, string args, string workDir)
        {
            try
            {
                if (sessionId == Process.GetCurrentProcess().SessionId)
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo(exePath, args);
                    startInfo.WorkingDirectory = workDir;
                    startInfo.UseShellExecute = false;
                    Process.Start(startInfo);
                    LogMgr.LogMessage("Started " + exePath + " in session " + sessionId);
                    return true;
                }

                return StartProcessAsUser(sessionId, exePath, args, workDir);
            }
            catch (Exception e)
            {
                LogMgr.LogException(e, "Start process failed: " + exePath);
                return false;
            }
        }

        private static bool StartProcessAsUser(int sessionId, string exePath, string args, string workDir)
        {
            IntPtr userToken = IntPtr.Zero;
            IntPtr primaryToken = IntPtr.Zero;
            IntPtr environment = IntPtr.Zero;
            try
            {
                if (!WTSQueryUserToken((uint)sessionId, out userToken))
                {
                    LogMgr.LogError("WTSQueryUserToken failed in session " + sessionId + ": " + new Win32Exception().Message);
                    return false;
                }

                if (!DuplicateTokenEx(userToken, MAXIMUM_ALLOWED, IntPtr.Zero, SecurityIdentification, TokenPrimary, out primaryToken))
                {
                    LogMgr.LogError("DuplicateTokenEx failed: " + new Win32Exception().Message);
                    return false;
                }

                uint creationFlags = NORMAL_PRIORITY_CLASS | CREATE_NEW_CONSOLE;
                if (CreateEnvironmentBlock(out environment, primaryToken, false))
                    creationFlags |= CREATE_UNICODE_ENVIRONMENT;
                else
                    environment = IntPtr.Zero;

                STARTUPINFO startupInfo = new STARTUPINFO();
                startupInfo.cb = Marshal.SizeOf(typeof(STARTUPINFO));
                startupInfo.lpDesktop = "winsta0\\default";

                PROCESS_INFORMATION processInfo;
                string commandLine = "\"" + exePath + "\"" + (string.IsNullOrEmpty(args) ? "" : " " + args);
                if (!CreateProcessAsUser(primaryToken, exePath, commandLine, IntPtr.Zero, IntPtr.Zero, false,
                    creationFlags, environment, workDir, ref startupInfo, out processInfo))
                {
                    LogMgr.LogError("CreateProcessAsUser failed for " + exePath + ": " + new Win32Exception().Message);
                    return false;
                }

                CloseHandle(processInfo.hThread);
                CloseHandle(processInfo.hProcess);
                LogMgr.LogMessage("Started " + exePath + " in session " + sessionId + ", pid: " + processInfo.dwProcessId);
                return true;
            }
            finally
            {
                if (environment != IntPtr.Zero)
                    DestroyEnvironmentBlock(environment);
                if (primaryToken != IntPtr.Zero)
                    CloseHandle(primaryToken);
                if (userToken != IntPtr.Zero)
                    CloseHandle(userToken);
            }
        }
    }
}
