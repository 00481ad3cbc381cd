/*
 * Observable collection of user messages that adds lookups and removals by message code or by
 * message type. Each lambda casts elements to UserMessage, so elements must be UserMessage
 * instances. Removal by code drops only the first match, while removal by type drops every match.
 * Each removal raises the base collection's change notification.
 */
using LyncAddOn.Constant;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Logging;

namespace LyncAddOn.Manager
{
    public class UserMessageList<T> : ObservableCollection<T>
    {
        /// <summary>
        /// 移除错误信息
        /// </summary>
        /// <param name="code"></param>
        public void Remove(MessageCode code)
        {
            // Only the first message with this code is removed, even if several share it.
            var result = this.Where(msg => (msg as UserMessage).MsgCode == code);
            if (result.Count() > 0)
            {
                Remove(result.ElementAt(0));
                LogMgr.LogMessage("Remove Error message Code: " + code);
            }
        }

        public void Remove(MessageType type)
        {
            IEnumerable<T> result = this.Where(msg => (msg as UserMessage).Type == type);

            // Copied into a list first, because removing items while enumerating the live Where
            // query would change the collection under the enumerator and throw.
            IEnumerable<T> toBeRemoved = new List<T>(result);
            foreach (T item in toBeRemoved)
            {
                Remove(item);
                LogMgr.LogMessage("Remove Error message Type: " + type);
            }
        }

        /// <summary>
        /// 获得userMessage
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public T GetUserMessage(MessageCode code)
        {
            // Gives default(T), which is null for reference types, when no message has the code.
            T t = default(T);
            var result = this.Where(msg => (msg as UserMessage).MsgCode == code);
            if (result.Count() > 0)
            {
                t = result.ElementAt(0);
            }

            return t;
        }
    }
}
