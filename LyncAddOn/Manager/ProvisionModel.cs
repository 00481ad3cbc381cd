/*
 * Holds provisioning settings for the add-on: server address, SRV prefix, auto-discovery switch,
 * meeting pattern and credentials. Each setter stores the value and then raises PropertyChanged
 * with the property's name, so bound views update.
 */
using System;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace LyncAddOn.Manager
{
    public class ProvisionModel : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public Regex AddonMeetingPattern
        {
            get { return _addonMeetingPattern; }
            set { _addonMeetingPattern = value; OnPropertyChanged("AddonMeetingPattern"); }
        }

        public string ServerSrvPrefix
        {
            get { return _serverSrvPrefix; }
            set { _serverSrvPrefix = value; OnPropertyChanged("ServerSrvPrefix"); }
        }

        public bool AutoFindServer
        {
            get { return _autoFindServer; }
            set { _autoFindServer = value; OnPropertyChanged("AutoFindServer"); }
        }

        string _serverAddress;
        public string ServerAddress
        {
            get
            {
                return _serverAddress;
            }

            // Every set appends a time stamp, so setting "x?a=1" stores "x?a=1&t=" followed by the
            // current UTC file time. The getter returns the stamped value, so passing it back in
            // adds a second stamp. Old and new values are logged before the field changes.
            set
            {
                string filetime = "t=" + DateTime.Now.ToFileTimeUtc().ToString();
                value = value + "&" + filetime;
                Logging.LogMgr.LogMessage(String.Format("CSS Server address changed: \r\n\t Current: {0} \r\n\t New: {1}",
                _serverAddress, value));
                _serverAddress = value;
                OnPropertyChanged("ServerAddress");
            }
        }

        private bool _savePassword;

        public bool SavePassword
        {
            get { return _savePassword; }
            set { _savePassword = value; OnPropertyChanged("SavePassword"); }
        }

        public string UserName
        {
            get { return _username; }
            set { _username = value; OnPropertyChanged("UserName"); }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; OnPropertyChanged("Password"); }
        }

        Regex _addonMeetingPattern = new Regex("\b\b");// non-visible
        /// <summary>
        /// Service and protocol labels in SRV record form; auto-discovery is on by default.
        /// </summary>
        string _serverSrvPrefix = "_css._tcp.";
        bool _autoFindServer = true;

        string _username = string.Empty;

        string _password = string.Empty;
    }
}
