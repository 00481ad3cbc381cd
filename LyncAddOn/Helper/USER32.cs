using System;

namespace LyncAddOn.Helper
{
    /// <summary>
    /// The signatures match the native hook callbacks. Keep a reference to any delegate passed to
    /// native code so it is not collected.
    /// </summary>
    public delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);
    public delegate void WinEventDelegate(IntPtr hWinEventHook, uint eventType,
        IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime);

    /// <summary>
    /// The values are the native GetAncestor flags and must not change.
    /// </summary>
    public enum GetAncestor_Flags
    {
        //GetParent retrieves the parent window. This does not include the owner, as it does with the GetParent function.
        GetParent = 1,
        //Retrieves the root window by walking the chain of parent windows.
        GetRoot = 2,
        // Retrieves the owned root window by walking the chain of parent and owner windows
        //returned by GetParent.
        GetRootOwner = 3
    }

    /// <summary>
    /// The values are the native GetWindow commands and must stay as they are.
    /// </summary>
    public enum GetWindow_Cmd : uint
    {
        GW_HWNDFIRST = 0,
        GW_HWNDLAST = 1,
        GW_HWNDNEXT = 2,
        GW_HWNDPREV = 3,
        GW_OWNER = 4,
        GW_CHILD = 5,
        GW_ENABLEDPOPUP = 6
    }
}
