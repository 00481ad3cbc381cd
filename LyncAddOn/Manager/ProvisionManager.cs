/*
 * Loads login and server settings from the application configuration into one shared
 * ProvisionModel, then keeps the configuration and the model in step. The constructor runs
 * Initialize, which reads the entries and subscribes to model and client property changes; later
 * model edits are written back through SaveToConfig. When the client's sign-in address changes,
 * UpdateSrvServerAddress either reads the server address from configuration or, with
 * auto-discovery on, resolves a DNS SRV record for the sign-in domain. If every try fails, an
 * error message is posted on the UI dispatcher.
 */
using LyncAddOn.Constant;
using System;
using System.Configuration;
using System.Linq;
using System.Windows;

using Logging;

namespace LyncAddOn.Manager
{
    public class ProvisionManager
    {
        /// <summary>
        /// The first access to Instance runs Initialize, so App.AppConfig must be loaded by then,
        /// and LyncClientManager.Instance is touched for the subscription.
        /// </summary>
        private static readonly ProvisionManager _instance = new ProvisionManager();

        private ProvisionManager() 
        {
            Initialize();
        }

        public static ProvisionManager Instance
        {
            get { return _instance; }
        }

        public ProvisionModel ProvisionModel
        {
            get { return _provisionModel; }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the model exists when Initialize
        /// fills it.
        /// </summary>
        private ProvisionModel _provisionModel = new ProvisionModel();

        /// <summary>
        /// 初始化参数设置，读取配置文件中的参数，进行UI的参数初始化
        /// </summary>
        public void Initialize()
        {
            //保存密码配置
            KeyValueConfigurationElement isSavePasswordObj = App.AppConfig.AppSettings.Settings[StringConstant.SAVE_PASSWORD];
            // A missing or unparsable value means false; for example, "yes" fails TryParse and
            // gives false, while "True" or "false" parse in any case.
            if (isSavePasswordObj == null)
            {
                this.ProvisionModel.SavePassword = false;
            }
            else
            {
                bool isSave;
                if (Boolean.TryParse(isSavePasswordObj.Value, out isSave))
                {
                    this.ProvisionModel.SavePassword = isSave;
                }
                else
                {
                    this.ProvisionModel.SavePassword = false;
                }
            }

            //用户名配置
            KeyValueConfigurationElement loginNameObj = App.AppConfig.AppSettings.Settings[StringConstant.USER_NAME];
            this.ProvisionModel.UserName = loginNameObj == null ? string.Empty : loginNameObj.Value;

            //用户密码配置
            KeyValueConfigurationElement passwordObj = App.AppConfig.AppSettings.Settings[StringConstant.PASSWORD];
            // A missing or empty entry gives an empty password without calling Decrypt; any other
            // value is decrypted.
            this.ProvisionModel.Password = passwordObj == null || string.IsNullOrEmpty(passwordObj.Value) ? string.Empty : Helper.AESCryptoUtil.Decrypt(passwordObj.Value);

            //自动发现服务器设置
            KeyValueConfigurationElement autoFindObj = App.AppConfig.AppSettings.Settings[StringConstant.AUTO_FIND_SERVER];
            // Case-insensitive compare, so "True" and "TRUE" both enable auto-discovery; an absent
            // entry keeps the shipped default, on.
            this.ProvisionModel.AutoFindServer = autoFindObj == null || autoFindObj.Value.ToLower() == "true";

            // Subscribed only after the values above are set, so change notifications raised while
            // loading do not reach ProvisionModel_PropertyChanged and get written straight back to
            // the config.
            LyncClientManager.Instance.ClientModel.PropertyChanged += ClientModel_PropertyChanged;
            this.ProvisionModel.PropertyChanged+=ProvisionModel_PropertyChanged; 
        }

        void ProvisionModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Matched by literal property names; other properties, such as AutoFindServer and
            // ServerAddress, are not persisted here.
            switch (e.PropertyName)
            {
                case "SavePassword":
                    SaveToConfig(StringConstant.SAVE_PASSWORD,this.ProvisionModel.SavePassword.ToString());
                    // Turning the option off also drops the stored password.
                    if (!this.ProvisionModel.SavePassword)
                    {
                        SaveToConfig(StringConstant.PASSWORD, string.Empty);
                    }
                    break;
                case "UserName":
                    SaveToConfig(StringConstant.USER_NAME,this.ProvisionModel.UserName);
                    break;
                case "Password":
                    // Stored only while the option is on, and encrypted so the config never holds
                    // the plain password.
                    SaveToConfig(StringConstant.PASSWORD,this.ProvisionModel.SavePassword ? Helper.AESCryptoUtil.Encrypt(this.ProvisionModel.Password) : string.Empty);
                    break;
            }
        }

        /// <summary>
        /// 监听参数变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ClientModel_PropertyChanged(
            object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            //Lync服务器地址变更
            if (e.PropertyName.Equals("LyncSignInAddr"))
            {
                // Runs on whatever thread raises the client event, and with auto-discovery on it
                // can block that thread for about 1.5 s when the lookups fail.
                UpdateSrvServerAddress();
            }
        }

        /// <summary>
        /// 保存配置到Config
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        private void SaveToConfig(
            string key,
            string value)
        {
            try
            {
                // An existing key is overwritten and a new one is added. Save with Modified writes
                // the change, and RefreshSection makes the next appSettings read reload from disk.
                // Exceptions are logged and swallowed, so the model keeps the new value even if
                // the file was not written.
                if (App.AppConfig.AppSettings.Settings.AllKeys.Contains(key))
                {
                    App.AppConfig.AppSettings.Settings[key].Value = value;
                }
                else
                {
                    App.AppConfig.AppSettings.Settings.Add(key, value);
                }
                App.AppConfig.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
            }
            catch (Exception exp)
            {
                LogMgr.LogException(exp, "Save config changes error.");
            }
        }

        /// <summary>
        /// 更新SRV服务器地址
        /// </summary>
        private void UpdateSrvServerAddress()
        {
            //自动发现服务器设置
            if (!this.ProvisionModel.AutoFindServer)
            {
                // With auto-discovery off, the address comes from the config; without the key the
                // address is left as it is.
                KeyValueConfigurationElement serverAddr = App.AppConfig.AppSettings.Settings[StringConstant.SERVER_ADDRESS];
                if (serverAddr != null)
                {
                    this.ProvisionModel.ServerAddress = serverAddr.Value;
                }

                return;
            }

            string signInAddr = LyncClientManager.Instance.ClientModel.LyncSignInAddr;
            if (string.IsNullOrEmpty(signInAddr))
            {
                return;
            }
            string domain = signInAddr.Substring(signInAddr.IndexOf('@') + 1);

            int retryCount = 0;
            // The post-increment compares 0, 1 and 2 before stopping, giving three queries, each
            // failure followed by a 500 ms sleep.
            while (retryCount++ < 3)
            {
                string ret = GetServerAddress(this.ProvisionModel.ServerSrvPrefix + domain);
                if (!string.IsNullOrEmpty(ret))
                {
                    string url = string.Format("Https://{0}/css/?c=lync", ret);
                    LogMgr.LogMessage("SRV found Server Address : " + url);

                    // Clears a failure message left by an earlier unsuccessful discovery.
                    GlobalMessageManager.Instance.Remove(MessageCode.DNS_SRV_FINDING_ERROR);

                    this.ProvisionModel.ServerAddress = url;
                    return;
                }

                System.Threading.Thread.Sleep(500);
            }

            // BeginInvoke queues the message onto the UI thread and returns without waiting;
            // ServerAddress is left unchanged.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                GlobalMessageManager.Instance.AddMessage(MessageType.Website, MessageCode.DNS_SRV_FINDING_ERROR);
            }));
        }

        /// <summary>
        /// 获取服务器地址
        /// </summary>
        public static string GetServerAddress(
            string srvKey)
        {
            // Returns "" when the lookup reports no record or throws, which the caller treats as a
            // failed try; otherwise returns "target:port".
            string retString = "";
            int port = -1;
            try
            {
                if (Helper.DnsUtil.GetSRVRecord(srvKey, out retString, out port))
                {
                    retString = retString + ":" + port.ToString();
                }
            }
            catch (Exception exp)
            {
                LogMgr.LogException(exp, "Query Server SRV Fail: " + srvKey);
            }
            return retString;
        }
    }
}
