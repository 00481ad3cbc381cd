// Stand-in for the chat client's SDK (Microsoft.Lync.Model), which no package registry serves.
// It holds only the members that the add-on calls, so that the add-on builds and its code can
// run without the client: no client is reachable through it, so the client object it hands out
// stays in the Invalid state and raises no events.
using System;

using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Extensibility;

#pragma warning disable 67

namespace Microsoft.Lync.Model
{
    public enum ClientState
    {
        Invalid,
        SignedOut,
        SignedIn,
        SigningOut
    }

    public class ClientStateChangedEventArgs : EventArgs
    {
        public ClientStateChangedEventArgs(ClientState oldState, ClientState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public ClientState OldState { get; private set; }

        public ClientState NewState { get; private set; }
    }

    public class Contact
    {
        public Contact(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; private set; }
    }

    public class LyncClient
    {
        private static readonly LyncClient _client = new LyncClient();
        private static readonly Automation _automation = new Automation();

        private LyncClient()
        {
            State = ClientState.Invalid;
            ConversationManager = new ConversationManager();
        }

        public static LyncClient GetClient()
        {
            return _client;
        }

        public static Automation GetAutomation()
        {
            return _automation;
        }

        public ClientState State { get; private set; }

        public string Uri { get; private set; }

        public ConversationManager ConversationManager { get; private set; }

        public event EventHandler<ClientStateChangedEventArgs> StateChanged;
    }
}
