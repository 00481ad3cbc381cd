using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Resources;
using System.Xml;

using LyncAddOn.Constant;
using LyncAddOn.Helper;
using LyncAddOn.Manager;
using Xunit;

namespace LyncAddOn.Tests
{
    /// <summary>
    /// The add-on's rules that run without WPF: the client strings its start reads, the saved
    /// password's encryption and the message list that App shows.
    /// </summary>
    public class AddOnRulesTests
    {
        /// <summary>
        /// App.LoadLyncString reads both sections of the compiled-in LyncMUIStrings.xml into one
        /// dictionary, which throws on an ID listed twice.
        /// </summary>
        [Fact]
        public void ClientStringsHoldEveryResourceIdOnce()
        {
            var resources = new ResourceReader(typeof(AESCryptoUtil).Assembly.GetManifestResourceStream("LyncAddOn.g.resources"));
            var entry = resources.Cast<DictionaryEntry>().Single(e => (string)e.Key == "resource/lyncmuistrings.xml");
            var doc = new XmlDocument();
            doc.Load((Stream)entry.Value);

            var ids = doc.SelectNodes("//Lync2010/Language[@Code='0409']/StringItem").Cast<XmlNode>()
                .Concat(doc.SelectNodes("//Lync2013/Language[@Code='0409']/StringItem").Cast<XmlNode>())
                .Select(node => node.Attributes["ID"].Value).ToList();

            Assert.Equal(Enum.GetNames(typeof(LyncResID)).OrderBy(id => id), ids.OrderBy(id => id));
        }

        /// <summary>
        /// GlobalMessageManager takes a message's text from the language resource named after its
        /// code, so every code the add-on or the content page can raise needs one.
        /// </summary>
        [Fact]
        public void LanguageFileHoldsATextForEveryMessageCode()
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lang_en-US.xaml"));
            var keys = doc.DocumentElement.ChildNodes.OfType<XmlElement>()
                .Where(node => node.InnerText.Trim().Length > 0)
                .Select(node => node.GetAttribute("Key", "http://schemas.microsoft.com/winfx/2006/xaml")).ToList();

            Assert.Empty(Enum.GetNames(typeof(MessageCode)).Where(code => code != "None").Except(keys));
        }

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
            Assert.Equal(new UserMessage(MessageCode.TIMEOUT), new UserMessage(MessageCode.TIMEOUT));
        }
    }
}
