using System.Diagnostics;
using System.Windows;

namespace LyncAddOn.View
{
    /// <summary>
    /// Tells that the content page needs a newer add-on, with a link to where it is downloaded.
    /// </summary>
    public partial class DownloadMsgBox : Window
    {
        /// <summary>
        /// The last one created, which is closed once the client signs in again.
        /// </summary>
        public static DownloadMsgBox LastMsgBox { get; private set; }

        private readonly string _address;

        public DownloadMsgBox(string address)
        {
            InitializeComponent();
            _address = address;
            AddressText.Text = address;
            LastMsgBox = this;
        }

        private void DownloadLink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(_address);
        }
    }
}
