using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;

using Logging;
using LyncAddOn.Constant;
using LyncAddOn.Helper;
using LyncAddOn.Manager;
using LyncAddOn.ViewModel;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Extensibility;

namespace LyncAddOn.View
{
    /// <summary>
    /// The add-on's window for a conversation with a meeting room: owned by the client's
    /// conversation window, it holds the content browser while it lives, dials the room, and
    /// passes the client's share commands and dial pad keys of that conversation to the content
    /// session until the conversation is removed.
    /// </summary>
    public partial class LyncConversationWindowWrapper : Window
    {
        private readonly ConversationWindow _conversationWindow;
        private readonly Contact _contact;
        private readonly ContentViewModel _content;

        public LyncConversationWindowWrapper(ConversationWindow conversationWindow, Contact contact)
        {
            InitializeComponent();
            _conversationWindow = conversationWindow;
            _contact = contact;
            _content = ViewManager.Instance.GetContentSession();
            DataContext = _content;
        }

        private IntPtr ConversationHwnd
        {
            get { return _conversationWindow.Handle; }
        }

        /// <summary>
        /// The content session's call is this conversation's room.
        /// </summary>
        private bool IsOwnCall
        {
            get { return _content.CurrentContact != null && _content.CurrentContact.Uri == _contact.Uri; }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            helper.Owner = ConversationHwnd;
            Win32Helper.SetParent(_content.ViewHandle, helper.Handle);

            _content.PropertyChanged += Content_PropertyChanged;
            LyncClientManager.Instance.PluginMsgReceiveWnd.OnShareCommand += OnShareCommand;
            if (App.IsLync2013Mode)
                DialPadHelper13.Instance.OnDialKeyChanged += OnDialKeyChanged;
            else
                DialPadHelper.Instance.OnDialKeyChanged += OnDialKeyChanged;
            LyncConversationManager.Instance.ConversationRemoved += OnConversationRemoved;

            MsgHookWnd.RegisterConversationHwnd(ConversationHwnd);
            _content.Dial.Execute(_contact);
        }

        private void Content_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "CallStatus" || !IsOwnCall)
                return;

            if (_content.IsCallConnected)
                MsgHookWnd.StartConversCall(ConversationHwnd);
            else if (_content.IsCallDisconnected)
                MsgHookWnd.StopConversCall(ConversationHwnd);
        }

        private void OnShareCommand(IntPtr hwnd, ShareType type)
        {
            if (hwnd != ConversationHwnd)
                return;

            LogMgr.LogMessage("Share command for the conversation window: " + type);
            switch (type)
            {
                case ShareType.Desktop:
                case ShareType.Primary_Monitor:
                case ShareType.Secondary_Monitor:
                    _content.ShareMonitor.Execute(type);
                    break;
                case ShareType.Program:
                    new SharedApplications().Show();
                    break;
            }
        }

        private void OnDialKeyChanged(string keys, IntPtr hwnd)
        {
            if (!IsOwnCall)
                return;

            if (_content.CallPwdStatus == CallPasswordStatus.PASSWORD_NEEDED ||
                _content.CallPwdStatus == CallPasswordStatus.PASSWORD_WRONG)
            {
                _content.InvokeScript(JSFunctionName.inputPassword, keys);
            }
        }

        private void OnConversationRemoved(Conversation conversation)
        {
            if (conversation != _conversationWindow.Conversation)
                return;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                LogMgr.LogMessage("The conversation of the wrapper window is removed, close it.");
                if (IsOwnCall)
                    _content.Hangup.Execute(null);
                MsgHookWnd.UnRegisterConversationHwnd(ConversationHwnd);

                _content.PropertyChanged -= Content_PropertyChanged;
                LyncClientManager.Instance.PluginMsgReceiveWnd.OnShareCommand -= OnShareCommand;
                if (App.IsLync2013Mode)
                    DialPadHelper13.Instance.OnDialKeyChanged -= OnDialKeyChanged;
                else
                    DialPadHelper.Instance.OnDialKeyChanged -= OnDialKeyChanged;
                LyncConversationManager.Instance.ConversationRemoved -= OnConversationRemoved;
                Close();
            }));
        }

        /// <summary>
        /// The content browser is given back before this window, its parent, is destroyed.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Win32Helper.SetParent(_content.ViewHandle, IntPtr.Zero);
        }
    }
}
