/*
 * Dialog that shows the configured server address from the app settings and closes with a true
 * dialog result on OK or a plain close on Cancel.
 */
using System.Windows;
using LyncAddOn.Constant;

namespace LyncAddOn.View
{
    /// <summary>
    /// TestInputServerAddress.xaml 的交互逻辑
    /// </summary>
    public partial class TestInputServerAddress : Window
    {
        public TestInputServerAddress()
        {
            InitializeComponent();

            this.TxtServer.Text = App.AppConfig.AppSettings.Settings[StringConstant.SERVER_ADDRESS].Value;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult makes ShowDialog return true to the caller, while Cancel leaves
            // it unset so the caller gets false.
            this.DialogResult = true;
            this.Close();
        }
    }
}
