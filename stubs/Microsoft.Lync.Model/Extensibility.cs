// Stand-in for the window automation part of the chat client's SDK: see LyncClient.cs.
using System;

namespace Microsoft.Lync.Model.Extensibility
{
    public class Automation
    {
        /// <summary>
        /// The client's window for this conversation; with no client there is no native window,
        /// so its handle is zero.
        /// </summary>
        public ConversationWindow GetConversationWindow(Microsoft.Lync.Model.Conversation.Conversation conversation)
        {
            return new ConversationWindow(conversation, IntPtr.Zero);
        }
    }

    public class ConversationWindow
    {
        public ConversationWindow(Microsoft.Lync.Model.Conversation.Conversation conversation, IntPtr handle)
        {
            Conversation = conversation;
            Handle = handle;
        }

        public Microsoft.Lync.Model.Conversation.Conversation Conversation { get; private set; }

        public IntPtr Handle { get; private set; }
    }
}
