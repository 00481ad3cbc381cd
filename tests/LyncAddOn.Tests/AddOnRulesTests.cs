using System.Linq;

using LyncAddOn.Constant;
using LyncAddOn.Helper;
using LyncAddOn.Manager;
using Xunit;

namespace LyncAddOn.Tests
{
    /// <summary>
    /// The add-on's rules that run without WPF: the saved password's encryption and the
    /// message list that App shows.
    /// </summary>
    public class AddOnRulesTests
    {
        [Fact]
        public void SavedPasswordSurvivesEncryptThenDecrypt()
        {
            string encrypted = AESCryptoUtil.Encrypt("s3cret password!");

            Assert.NotEqual("s3cret password!", encrypted);
            Assert.Equal("s3cret password!", AESCryptoUtil.Decrypt(encrypted));
        }

        [Fact]
        public void DecryptOfTextThatIsNotCipherGivesEmpty()
        {
            Assert.Equal("", AESCryptoUtil.Decrypt("not base64 at all"));
        }

        private static UserMessageList<UserMessage> NewList()
        {
            return new UserMessageList<UserMessage>
            {
                new UserMessage(MessageCode.TIMEOUT, MessageType.Provision, "first", null),
                new UserMessage(MessageCode.TIMEOUT, MessageType.Provision, "second", null),
                new UserMessage(MessageCode.CANNOT_ACCESS_SERVER, MessageType.Website, "site", null),
                new UserMessage(MessageCode.INVALID_CREDENTIAL, MessageType.Provision, "login", null),
            };
        }

        [Fact]
        public void RemoveByCodeRemovesOnlyTheFirstMatch()
        {
            var list = NewList();

            list.Remove(MessageCode.TIMEOUT);

            Assert.Equal(new[] { "second", "site", "login" }, list.Select(m => m.MsgContent));
        }

        [Fact]
        public void RemoveByTypeRemovesEveryMatch()
        {
            var list = NewList();

            list.Remove(MessageType.Provision);

            Assert.Equal(new[] { "site" }, list.Select(m => m.MsgContent));
        }

        [Fact]
        public void MessagesAreEqualByCodeAndText()
        {
            var list = NewList();

            Assert.Contains(new UserMessage(MessageCode.TIMEOUT, MessageType.General, "second", null), list);
            Assert.DoesNotContain(new UserMessage(MessageCode.TIMEOUT, MessageType.Provision, "third", null), list);
            Assert.DoesNotContain(new UserMessage(MessageCode.NETWORK_ERROR, MessageType.Provision, "site", null), list);
            Assert.Equal(new UserMessage(MessageCode.TIMEOUT), new UserMessage(MessageCode.TIMEOUT, MessageType.Provision, "", null));
        }
    }
}
