using System;
using System.Windows;
using System.Windows.Input;

using Logging;
using LyncAddOn.Constant;

namespace LyncAddOn.Manager
{
    /// <summary>
    /// The add-on's list of messages for the user, which App shows as the tray icon, balloon and
    /// message list. Callers may be on any thread; the list is bound to the UI, so every change
    /// runs on the application's dispatcher.
    /// </summary>
    public class GlobalMessageManager
    {
        private static readonly GlobalMessageManager _instance = new GlobalMessageManager();

        private readonly UserMessageList<UserMessage> _messageList = new UserMessageList<UserMessage>();

        private GlobalMessageManager()
        {
        }

        public static GlobalMessageManager Instance
        {
            get { return _instance; }
        }

        public UserMessageList<UserMessage> MessageList
        {
            get { return _messageList; }
        }

        public void AddMessage(MessageType type, MessageCode code)
        {
            AddMessage(type, code, null);
        }

        /// <summary>
        /// The message text is the language resource named after the code. A message equal to
        /// one already listed is not added again.
        /// </summary>
        public void AddMessage(MessageType type, MessageCode code, ICommand command)
        {
            RunOnDispatcher(() =>
            {
                string content = Application.Current.TryFindResource(code.ToString()) as string;
                UserMessage message = new UserMessage(code, type, content, command == null ? null : new ICommand[] { command });
                if (_messageList.Contains(message))
                    return;

                _messageList.Add(message);
                LogMgr.LogMessage("Add Error message Code: " + code + ", Type: " + type);
            });
        }

        public void Remove(MessageCode code)
        {
            RunOnDispatcher(() => _messageList.Remove(code));
        }

        public void ClearAll()
        {
            RunOnDispatcher(() => _messageList.Clear());
        }

        private static void RunOnDispatcher(Action action)
        {
            if (Application.Current.Dispatcher.CheckAccess())
                action();
            else
                Application.Current.Dispatcher.Invoke(action);
        }
    }
}
