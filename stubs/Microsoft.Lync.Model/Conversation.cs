// Stand-in for the conversation part of the chat client's SDK: see LyncClient.cs.
using System;
using System.Collections.Generic;

#pragma warning disable 67

namespace Microsoft.Lync.Model.Conversation
{
    public class ConversationManager
    {
        public ConversationManager()
        {
            Conversations = new List<Conversation>();
        }

        public IList<Conversation> Conversations { get; private set; }

        public event EventHandler<ConversationManagerEventArgs> ConversationAdded;

        public event EventHandler<ConversationManagerEventArgs> ConversationRemoved;
    }

    public class ConversationManagerEventArgs : EventArgs
    {
        public ConversationManagerEventArgs(Conversation conversation)
        {
            Conversation = conversation;
        }

        public Conversation Conversation { get; private set; }
    }

    public class Conversation
    {
        public Conversation()
        {
            Participants = new List<Participant>();
        }

        public IList<Participant> Participants { get; private set; }

        public event EventHandler<ParticipantCollectionChangedEventArgs> ParticipantAdded;
    }

    public class Participant
    {
        public Participant(Conversation conversation, Contact contact, bool isSelf)
        {
            Conversation = conversation;
            Contact = contact;
            IsSelf = isSelf;
        }

        public bool IsSelf { get; private set; }

        public Contact Contact { get; private set; }

        public Conversation Conversation { get; private set; }
    }

    public class ParticipantCollectionChangedEventArgs : EventArgs
    {
        public ParticipantCollectionChangedEventArgs(Participant participant)
        {
            Participant = participant;
        }

        public Participant Participant { get; private set; }
    }
}
