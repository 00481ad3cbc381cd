/*
 * Singleton that opens the main content window, keeps the UI dispatcher and wraps the Lync
 * conversation window on the UI thread for each conversation the conversation manager reports. It
 * also derives a cached DPI scale factor from the registry and exposes the main window's view
 * model. Initialize stores the dispatcher before subscribing to the event, so the handler can use
 * it.
 */
using System;
using Window = System.Windows.Window;
using System.Linq;
using LyncAddOn.ViewModel;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Extensibility;
using Microsoft.Lync.Model;
using Logging;
using LyncAddOn.Manager;
using LyncAddOn.Constant;

namespace LyncAddOn.View
{
    public class ViewManager
    {
        #region Singlton
        /// <summary>
        /// 单例模式（线程安全实现，不需要加lock），虽然所有的View的构造务必在UI主线程实施
        /// </summary>
        private static readonly ViewManager _instance = new ViewManager();
        public static ViewManager Instance { get { return _instance; } }

        private Dispatcher UIDispatcher;

        private ViewManager() { }
        #endregion Singlton

        //在DMA Lync插件启动后，调用ViewManager的Initialize方法，该方法
        //1. 创建主窗口
        //2. 持有对UI线程通过Dispatcher进行UI更新
        //3. 初始化各类View实例
        public void Initialize(Dispatcher uiDispatcher)
        {
            //1. 创建主窗口
            ContentBrowser.Instance.Show();

            //2. 持有对UI线程通过Dispatcher进行UI更新
            UIDispatcher = uiDispatcher;

            //3. 初始化各类View实例
            LyncConversationManager.Instance.RMXConversationAdded += Instance_RMXConversationAdded;
        }

        private void Instance_RMXConversationAdded(Conversation conversation, Contact contact)
        {
            // The conversation window is looked up on the event's own thread, and only creating
            // and showing the wrapper is marshalled to the UI thread at Send priority.
            ConversationWindow cvWindow = LyncClient.GetAutomation().GetConversationWindow(conversation);

            this.UIDispatcher.BeginInvoke(DispatcherPriority.Send, new System.Action(() =>
            {
                LogMgr.LogMessage("Try to create a conversation wrapper window.");

                // A window without a conversation gets no wrapper, and the contact URI is logged
                // instead.
                if (cvWindow.Conversation != null)
                {
                    LyncConversationWindowWrapper cwWrapper = new LyncConversationWindowWrapper(cvWindow, contact);
                    cwWrapper.Show();
                }
                else
                {
                    LogMgr.LogMessage(
                        string.Format("The conversation from: {0} is NULL, don't show the wrapper window.", contact.Uri));
                }
            }));
        }

        private float _dpiRatio = 0;
        public float DPIRatio
        {
            get
            {
                // Zero marks the ratio as not yet read, so the registry is queried once and then
                // cached. 96 is the default when the value is missing, so 96 gives 1.0 and 144
                // gives 1.5.
                if (_dpiRatio == 0)
                {
                    int dpi = (int)Microsoft.Win32.Registry.GetValue(StringConstant.SYS_DPI_ADDR,
                 StringConstant.SYS_DPI_NAME, 96);

                    LogMgr.LogMessage("Current user DPI: " + dpi);

                    _dpiRatio = dpi / 96f;
                }

                return _dpiRatio;
            }
        }

        /// <summary>
        /// Get's singlton instance of ContentSession.
        /// </summary>
        public ContentViewModel GetContentSession()
        {
            // The view model is whatever the main window holds as its DataContext, cast directly.
            return (ContentViewModel)ContentBrowser.Instance.DataContext;

        }
    }
}
