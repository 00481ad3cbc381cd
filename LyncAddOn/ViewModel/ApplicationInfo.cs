/*
 * Builds a list of other top-level windows, each with title, icon and snapshot, for picking an
 * application to share. RefreshAppListInfo clears the list, asks the page in the ContentBrowser's
 * WebBrowser for window handles, and passes each handle to EnumWindowsProc, which filters it with
 * IsNeededAppWnd and adds an ApplicationInfo. The list is static, so every
 * SharedApplicationViewModel instance sees the same entries, and ShowNoProgramsTitle follows its
 * count. Snapshots are drawn with PrintWindow into a GDI bitmap and converted to a WPF
 * BitmapSource.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Media.Imaging;
using LyncAddOn.Constant;
using LyncAddOn.Helper;
using LyncAddOn.Manager;
using Logging;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows;
using Microsoft.Lync.Model;
using System.Diagnostics;
using System.Collections.Specialized;


namespace LyncAddOn.ViewModel
{
    public class ApplicationInfo : BaseViewModel
    {
        private object appIcon;
        public object AppIcon
        {
            get { return appIcon; }
            set { appIcon = value;
            OnPropertyChanged("AppIcon");
            }
        }

        private object appSnapshot;
        public object AppSnapshot
        {
            get { return appSnapshot; }
            set {  appSnapshot = value;
            OnPropertyChanged("AppSnapshot");
            }
        }

        private string appName;
        public string AppName
        {
            get { return appName; }
            set { appName = value; 
            OnPropertyChanged("AppName");
            }
        }

        /// <summary>
        /// EnumWindowsProc fills this from hWnd.ToInt32(), so the handle is kept as a 32-bit value.
        /// </summary>
        private int hwnd;
        public int HWND
        {
            get { return hwnd; }
            set { hwnd = value;
            OnPropertyChanged("HWND");
            }
        }
    }

    public class SharedApplicationViewModel : BaseViewModel
    {
        public ObservableCollection<ApplicationInfo> AppInfos
        {
            get { return _appInfos; }
        }
        /// <summary>
        /// Static and initialized once, so AppInfos is never null and its contents outlive any
        /// single view model.
        /// </summary>
        private static ObservableCollection<ApplicationInfo> _appInfos = new ObservableCollection<ApplicationInfo>();

        private ApplicationInfo _curSelectedApp;
        public ApplicationInfo CurSelectedApp
        {
            get { return _curSelectedApp; }
            set
            {
                _curSelectedApp = value;
                OnPropertyChanged("CurSelectedApp");
            }
        }

        public SharedApplicationViewModel()
        {
            // Each constructed instance adds its own handler to the shared static collection.
            _appInfos.CollectionChanged += new NotifyCollectionChangedEventHandler(_appInfos_CollectionChanged);
        }

        private void _appInfos_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Runs on every change, including Clear, so after a refresh that finds nothing the
            // value becomes true (count 0 <= 0).
            ShowNoProgramsTitle = _appInfos.Count <= 0;
        }

        private bool _showNoProgramsTitle;
        public bool ShowNoProgramsTitle
        {
            get { return _showNoProgramsTitle;}
            set 
            {
                _showNoProgramsTitle = value;
                OnPropertyChanged("ShowNoProgramsTitle");
            }
        }

        /// <summary>
        /// Clearing first keeps repeated refreshes from adding duplicate entries.
        /// </summary>
        public void RefreshAppListInfo()
        {
            if (AppInfos != null)
            {
                AppInfos.Clear();
            }
            var context = ((ContentViewModel)View.ContentBrowser.Instance.DataContext);
            WebBrowser client = context.Client;
            try
            {
                // Each item's key is parsed below as a decimal window handle; a key that does not
                // parse throws FormatException, which is logged, and the remaining items are
                // skipped while entries already added stay.
                JArray appHWNDs = JArray.ExeJSPArrayFunc(client, JSFunctionName.getApplicationList.ToString());

                if (appHWNDs.Count > 0)
                {
                    foreach (var item in appHWNDs)
                    {
                        IntPtr hwnd = (IntPtr)Int32.Parse(item.Key);
                        // Called directly, not as an EnumWindows callback; the lParam is unused
                        // and the return value is ignored.
                        EnumWindowsProc(hwnd, IntPtr.Zero);
                    }
                }
            }
            catch (Exception e)
            {
                LogMgr.LogException(e);
            }
        }

        /// <summary>
        /// The caller owns and must dispose the returned Bitmap; for an 800x600 window rect the GDI
        /// bitmap and the result are 800x600.
        /// </summary>
        public static Bitmap GetWindowSnapshotBmp(IntPtr hWnd)
        {
            IntPtr hScreenDc = Win32Helper.GetWindowDC(hWnd);
            RECT rect = new RECT();
            bool ret = Win32Helper.GetWindowRect(hWnd, ref rect);
            // A failed rect query or a zero or negative width or height yields null instead of a
            // bitmap.
            if (!ret || rect.Width <= 0 || rect.Height <= 0)
            {
                return null;
            }
            IntPtr bmpHandle = Win32Helper.CreateCompatibleBitmap(hScreenDc, rect.Width, rect.Height);
            IntPtr windowDc = Win32Helper.CreateCompatibleDC(hScreenDc);
            Win32Helper.SelectObject(windowDc, bmpHandle);
            // Flag 0 asks the window to render its whole window, not just its client area, into
            // the memory DC.
            Win32Helper.PrintWindow(hWnd, windowDc, 0);

            // FromHbitmap copies the pixels, so the GDI bitmap and DCs can be released right
            // after.
            Bitmap windowBmp = Bitmap.FromHbitmap(bmpHandle);
            Win32Helper.ReleaseDC(hWnd, hScreenDc);
            Win32Helper.DeleteDC(windowDc);
            Win32Helper.DeleteObject(bmpHandle);

            return windowBmp;
        }

        public static BitmapSource GetWindowSnapshot(IntPtr handle)
        {
            // The using block disposes the GDI+ bitmap once converted; a null bitmap passes
            // through as a null result.
            using (Bitmap windowBmp = GetWindowSnapshotBmp(handle))
            {
                return GetBmpSource(windowBmp);
            }
        }

        public static BitmapSource GetBmpSource(Bitmap bmp)
        {
            if (bmp == null)
            {
                return null;
            }
            // GetHbitmap makes a new GDI bitmap, which must be deleted after the BitmapSource is
            // built.
            IntPtr hbmp = bmp.GetHbitmap();
            BitmapSource bmpSource = Imaging.CreateBitmapSourceFromHBitmap(hbmp, IntPtr.Zero, new Int32Rect(0, 0,
                bmp.Width, bmp.Height),
                null);
            Win32Helper.DeleteObject(hbmp);

            return bmpSource;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: visible, owned by the desktop, larger
        /// than 1x1 pixels (a window 1 pixel tall is rejected), and not belonging to this process,
        /// explorer, or the Lync client process.
        /// </summary>
        public static bool IsNeededAppWnd(IntPtr hWnd)
        {
            if (!Win32Helper.IsWindowVisible(hWnd))
            {
                return false;
            }

            if (!Win32Helper.IsOwnedByDesktop(hWnd))
            {
                return false;
            }

            RECT rect = new RECT();
            bool ret = Win32Helper.GetWindowRect(hWnd, ref rect);
            if (!ret || rect.Width <= 1 || rect.Height <= 1)
            {
                return false;
            }

            string curProcName = Process.GetCurrentProcess().ProcessName;
           if (Win32Helper.IsWindowOwnedByProcess(hWnd, curProcName))
            {
                return false;
            }

           if (Win32Helper.IsWindowOwnedByProcess(hWnd, "explorer"))
           {
               return false;
           }
           string lyncProcName = LyncClientManager.Instance.ClientModel.ProcName;
           if (Win32Helper.IsWindowOwnedByProcess(hWnd, lyncProcName))
           {
               return false;
           }

           return true;
        }

        /// <summary>
        /// Always returns true, including for skipped windows, matching the EnumWindows convention
        /// of continuing enumeration.
        /// </summary>
        public bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam)
        {
            if (!IsNeededAppWnd(hWnd))
            {
                return true;
            }

            string curTitle = Win32Helper.GetWindowText(hWnd);
            if (string.IsNullOrEmpty(curTitle))
            {
                // Untitled windows are named by their handle in hexadecimal, so handle 6699
                // becomes "1A2B".
                curTitle = hWnd.ToInt32().ToString("X");
            }

            try
            {
                BitmapSource snapShot = null, appIcon = null;
                Icon icon = Win32Helper.GetAppIcon(hWnd);
                if (icon != null)
                {
                    appIcon = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, new Int32Rect(0, 0, icon.Width, icon.Height), null);
                }
                using (Bitmap windowBmp = GetWindowSnapshotBmp(hWnd))
                {
                    snapShot = GetBmpSource(windowBmp);
                }
                // Minimized windows get no snapshot even though one was captured above.
                if (Win32Helper.IsIconic(hWnd))
                {
                    snapShot = null;
                }

                ApplicationInfo appInfo = new ApplicationInfo
                {
                    HWND = hWnd.ToInt32(),
                    AppIcon = appIcon,
                    AppSnapshot = snapShot,
                    AppName = curTitle
                };

                // Adding raises CollectionChanged, which sets ShowNoProgramsTitle to false.
                AppInfos.Add(appInfo);
            }
            catch(Exception e)
            {
                // A failure for one window is logged and only that window is left out.
                LogMgr.LogException(e);
            }

            return true;
        }
    }
   
}
