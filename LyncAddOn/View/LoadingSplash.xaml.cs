using System.Windows;

namespace LyncAddOn.View
{
    /// <summary>
    /// Shown while the add-on signs in to the content server.
    /// </summary>
    public partial class LoadingSplash : Window
    {
        public LoadingSplash()
        {
            InitializeComponent();
        }
    }
}
