/*
 * Tracks Lync conversations that contain a non-self participant whose contact URI matches the
 * provisioned meeting pattern, and raises an event when such a conversation starts being tracked
 * or is removed. LyncConversationAdded and LyncConversationRemoved have the shape of
 * conversation-manager event handlers. Each added conversation gets a ParticipantAdded handler, so
 * a conversation that gains a matching participant later is also caught. Both the initial scan and
 * the participant handler go through OnRMXConversationAdded, which uses the shared list so each
 * conversation is announced once. Removal drops the conversation from that list.
 */
using Microsoft.Lync.Model.Conversation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Logging;

namespace LyncAddOn.Manager
{
    public class LyncConversationManager
    {
        /// <summary>
        /// 私有化构造函数
        /// </summary>
        private LyncConversationManager()
        {
        }

        /// <summary>
        /// Created in the static initializer, so Instance returns this same object on every access.
        /// </summary>
        private static LyncConversationManager _instance = new LyncConversationManager();

        public static LyncConversationManager Instance
        {
            get
            {
                return _instance;
            }
        }

        public event RMXConversationAddedDelegate RMXConversationAdded;
        public event ConversationRemovedDelegate ConversationRemoved;

        /// <summary>
        /// VMR会话列表
        /// </summary>
        private List<Conversation> _lstRMXConversation = new List<Conversation>();

        /// <summary>
        /// Returns false for null without searching; otherwise true only between a conversation's
        /// first match and its removal.
        /// </summary>
        public bool IsContainConversation(Conversation conversation)
        {
            return conversation != null && _lstRMXConversation.Contains(conversation);
        }

        /// <summary>
        /// Lync会话销毁
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void LyncConversationRemoved(Object sender, ConversationManagerEventArgs e)
        {
            int hashCode = e.Conversation.GetHashCode();
            LogMgr.LogMessage(string.Format("On Lync-Conversation Removed. --Hash=[{0}]", hashCode));

            // Every added conversation got the participant handler, so it is detached from each
            // removed one, tracked or not, and none holds a reference back to this manager.
            e.Conversation.ParticipantAdded -= Conversation_ParticipantAdded;

            // Only tracked conversations raise ConversationRemoved; untracked ones are just
            // unhooked and logged.
            if (_lstRMXConversation.Contains(e.Conversation))
            {
                _lstRMXConversation.Remove(e.Conversation);

                // The list entry is removed before this check, so tracking ends even when nobody
                // subscribes.
                if (ConversationRemoved != null)
                {
                    LogMgr.LogMessage("Raise VMR conversation removed. --" + hashCode);
                    ConversationRemoved(e.Conversation);
                }
            }
        }

        /// <summary>
        /// 判断Lync会话是否是VMR会议。如果是，则触发VMR会话添加事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void LyncConversationAdded(Object sender, ConversationManagerEventArgs e)
        {
            int hashCode = e.Conversation.GetHashCode();
            LogMgr.LogMessage(string.Format("On Lync-Conversation Added. --Hash=[{0}]", hashCode));
            // Hooked before the scan, so a participant who joins after the scan is still checked
            // by Conversation_ParticipantAdded.
            e.Conversation.ParticipantAdded += Conversation_ParticipantAdded;
            foreach (var participant in e.Conversation.Participants)
            {
                LogMgr.LogMessage(string.Format("Conversation[{0}]'s participant: {1}.", hashCode, participant.Contact.Uri));
                // The user's own participant is never tested; the first participant whose URI
                // matches wins, and the break keeps the event to one per conversation with that
                // participant's contact.
                if (!participant.IsSelf && ProvisionManager.Instance.ProvisionModel.AddonMeetingPattern.IsMatch(participant.Contact.Uri))
                {
                    LogMgr.LogMessage("Matched MeetingPattern --- Raise VMR conversation added. --" + hashCode);
                    OnRMXConversationAdded(e.Conversation, participant);
                    break;
                }
            }
        }

        /// <summary>
        /// 判断Lync会话是否是VMR会议。如果是，则触发VMR会话添加事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Conversation_ParticipantAdded(Object sender, ParticipantCollectionChangedEventArgs e)
        {
            if (!e.Participant.IsSelf)
            {
                LogMgr.LogMessage("On Lync-Conversation Participant  Added.");

                // The conversation comes from the participant, not from sender; the list check
                // skips conversations already announced.
                if (ProvisionManager.Instance.ProvisionModel.AddonMeetingPattern.IsMatch(e.Participant.Contact.Uri) && !_lstRMXConversation.Contains(e.Participant.Conversation))
                {
                    LogMgr.LogMessage("Raise VMR conversation added, because participant added");
                    OnRMXConversationAdded(e.Participant.Conversation, e.Participant);
                }
            }
        }

        /// <summary>
        /// VMR会话添加
        /// </summary>
        /// <param name="con"></param>
        private void OnRMXConversationAdded(Conversation con, Participant participant)
        {
            // Guards against a second announcement when both the initial scan and ParticipantAdded
            // find a match for the same conversation.
            if (!_lstRMXConversation.Contains(con))
            {
                _lstRMXConversation.Add(con);
                RMXConversationAdded(con, participant.Contact);
            }
        }
    }
}
