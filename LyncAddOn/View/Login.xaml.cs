using System.Windows;

namespace LyncAddOn.View
{
    /// <summary>
    /// Asks for the credentials of the content server; its DataContext is the ContentViewModel.
    /// </summary>
    public partial class Login : Window
    {
        public Login()
        {
            InitializeComponent();
        }
    }
}
