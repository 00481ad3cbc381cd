using System.ComponentModel;
using System.Windows;

namespace LyncAddOn.View
{
    /// <summary>
    /// Lists the add-on's messages, each with a button per command.
    /// </summary>
    public partial class GlobalMessages : Window
    {
        public GlobalMessages()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closing only hides the window, since App shows the same instance again.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
            e.Cancel = true;
        }
    }
}
