/*
 * Defines two bindable models that raise PropertyChanged on every property set. UserMessage
 * carries a message code, type, optional text, attached commands and a log level, and compares by
 * code plus text. LyncClientModel holds the signed-in address and client state, and works out
 * client paths. The process name and registry roots are picked by App.IsLync2013Mode.
 * LyncInstallPath is read from the registry on first successful use and cached, and ExeFile and
 * LangRes are built from it and cached in turn, so a later mode change does not alter those cached
 * values.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Win32;
using Microsoft.Lync.Model;
using LyncAddOn.Constant;

namespace LyncAddOn.Manager
{
    public class UserMessage : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged
        /// <summary>
        /// The event occur when a property of this instance changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Indentify the method to notify any object bind to this instance on UI that some property changes.
        /// </summary>
        /// <param name="propName"></param>
        void OnPropertyChanged(string propName)
        {
            // The null check skips raising when nothing is subscribed, which includes every set
            // made inside a constructor; setters call this even when the new value equals the old
            // one.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion

        /// <summary>
        /// Only one property is set here; the other enum property keeps its default, Commands stays
        /// null and Level stays Off.
        /// </summary>
        public UserMessage(string msgContent)
        {
            MsgContent = msgContent;
        }

        public UserMessage(MessageCode msgCode)
        {
            MsgCode = msgCode;
        }

        /// <summary>
        /// Chains with MessageCode.None, so two such messages are equal exactly when their text
        /// matches.
        /// </summary>
        public UserMessage(MessageType type, string msgContent, ICommand[] operation)
            : this(MessageCode.None, type, msgContent, operation)
        {
        }

        /// <summary>
        /// Type defaults to General and, through the next constructor, MsgContent to null.
        /// </summary>
        public UserMessage(MessageCode msgCode, ICommand[] operation) :
            this(msgCode, MessageType.General, operation) { }

        public UserMessage(MessageCode msgCode, MessageType type, ICommand[] operation) :
            this(msgCode, type, null, operation) { }

        /// <summary>
        /// Each assignment goes through its setter, but no handler can be attached yet, so no event
        /// is observed.
        /// </summary>
        public UserMessage(MessageCode msgCode, MessageType type, string msgContent, ICommand[] operation)
        {
            MsgCode = msgCode;
            Type = type;
            Commands = operation;
            MsgContent = msgContent;
        }

        #region Propeties
        string _msgContent;
        public string MsgContent
        {
            get { return _msgContent; }
            set
            {
                _msgContent = value;
                OnPropertyChanged("MsgContent");
            }
        }

        MessageType _type;
        public MessageType Type
        {
            get { return _type; }
            set
            {
                _type = value;
                OnPropertyChanged("Type");
            }
        }

        MessageCode _msgCode;
        public MessageCode MsgCode
        {
            get { return _msgCode; }
            set
            {
                _msgCode = value;
                OnPropertyChanged("MsgCode");
            }
        }

        ICommand[] _commands;
        public ICommand[] Commands
        {
            get { return _commands; }
            set
            {
                _commands = value;
                OnPropertyChanged("Commands");
            }
        }

        /// <summary>
        /// No constructor assigns this, so every message starts at Off until set.
        /// </summary>
        Logging.LogLevel _level = Logging.LogLevel.Off;
        public Logging.LogLevel Level
        {
            get { return _level; }
            set
            {
                _level = value;
                OnPropertyChanged("Level");
            }
        }
#endregion

        /// <summary>
        /// Two messages are equal when MsgCode matches and MsgContent matches by ordinal
        /// comparison. A null MsgContent counts as empty on either side; on this side it is written
        /// back through the setter, so PropertyChanged fires during the comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && obj is UserMessage)
            {
                if (((UserMessage)obj).MsgCode == this.MsgCode)
                {
                    if (this.MsgContent == null) this.MsgContent = string.Empty;
                    return this.MsgContent.Equals(((UserMessage)obj).MsgContent ?? string.Empty);
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Concatenating a null MsgContent adds nothing, so null and empty text hash alike,
            // matching Equals; code None with null or "" both hash the string "None".
            return (this.MsgCode.ToString() + this.MsgContent).GetHashCode();
        }
    }

    public class LyncClientModel : INotifyPropertyChanged
    {
#region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion

        #region Properties

        #region General

        /// <summary>
        /// Defaults to pinned until a caller sets it to false.
        /// </summary>
        bool _isPinShareTopBar = true;
        /// <summary>
        /// Determine whether we should pin top borader while sharing content.
        /// </summary>
        public bool IsPinShareTopBar
        {
            get { return _isPinShareTopBar; }
            set
            {
                _isPinShareTopBar = value;
                OnPropertyChanged("IsPinShareTopBar");
            }
        }

        #region External

        string _lyncSignInAddr = string.Empty;
        /// <summary>
        /// The address of the signed-in Lync Client， e.g. "name@domain.com"
        /// </summary>
        public string LyncSignInAddr
        {
            get
            {
                return _lyncSignInAddr;
            }
            set
            {
                if (value != null && value.StartsWith("sip:"))
                {
                    value = value.Substring(4);
                }
                _lyncSignInAddr = value;
                OnPropertyChanged("LyncSignInAddr");
            }
        }

        /// <summary>
        /// Stays Invalid until a caller assigns a state.
        /// </summary>
        ClientState _lyncState = ClientState.Invalid;
        /// <summary>
        /// Lync Client state - <see cref="ClientState"/>
        /// </summary>
        public ClientState LyncState
        {
            get
            {
                return _lyncState;
            }
            set
            {
                _lyncState = value;
                OnPropertyChanged("LyncState");
            }
        }

        /// <summary>
        /// Indentify the Process Name for Lync Client
        /// </summary>
        public string ProcName
        {
            get
            {
                // Read afresh on each access, unlike the cached ExeFile.
                return App.IsLync2013Mode ? "lync" : "communicator";
            }
        }

        /// <summary>
        /// Indentify the root registry key for Lync Client
        /// </summary>
        public string RootRegKey
        {
            get
            {
                return App.IsLync2013Mode ? StringConstant.LYNC_2013_REG_CU_ROOT
                        : StringConstant.LYNC_2010_REG_CU_ROOT;
            }
        }

        string _exeFile = string.Empty;
        /// <summary>
        /// The full path for the executable Lync Client process
        /// </summary>
        public string ExeFile
        {
            get
            {
                // With an empty install path the result is just "lync.exe" or "communicator.exe",
                // which is non-empty and so is cached and never rebuilt.
                if (string.IsNullOrEmpty(_exeFile))
                {
                    // No separator is inserted, so the path is correct only when the registry
                    // value already ends with one.
                    _exeFile = LyncInstallPath + ProcName + ".exe";
                }
                return _exeFile;
            }
        }

        string _lyncInstallPath = string.Empty;
        /// <summary>
        /// The installation path for Lync Client
        /// </summary>
        public string LyncInstallPath
        {
            get
            {
                // A null or empty result leaves the field empty, so the registry is queried again
                // on the next read.
                if (string.IsNullOrEmpty(_lyncInstallPath))
                {
                    string regPath = App.IsLync2013Mode ? StringConstant.LYNC_2013_REG_LM_ROOT : StringConstant.LYNC_2010_REG_LM_ROOT;
                    // Registry.GetValue returns null when the key is absent and the string.Empty
                    // default when only the value is absent; a non-string value makes the cast
                    // throw.
                    _lyncInstallPath = (string)Registry.GetValue(regPath, StringConstant.LYNC_REG_PATH_KEY,
                        string.Empty);
                }
                return _lyncInstallPath;
            }
        }

        string _lyncLangRes = null;
        public string LangRes
        {
            get
            {
                // Only null triggers a build, so a template made from an empty install path is
                // cached too; with install path "C:\L" the result is "C:\L\{0}\LCLang.dll", with
                // {0} left as a format placeholder.
                if (_lyncLangRes == null)
                {
                    _lyncLangRes = LyncInstallPath + @"\{0}\LCLang.dll";
                }
                return _lyncLangRes;
            }
        }
#endregion
#endregion
#endregion
    }
}
