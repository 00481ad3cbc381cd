/*
 * Declares the kinds of conversation operations and two callback signatures that take a Lync
 * conversation, one of which also takes a contact.
 */
namespace LyncAddOn.Manager
{
    public enum ConversOperateType
    {
        UnKown,
        Add,
        Remove,
        StartCall,
        StopCall,
        RegPluginHwnd,
    };

    public delegate void ConversationRemovedDelegate(Microsoft.Lync.Model.Conversation.Conversation conversation);

    public delegate void RMXConversationAddedDelegate(Microsoft.Lync.Model.Conversation.Conversation conversation,Microsoft.Lync.Model.Contact contact);
}
