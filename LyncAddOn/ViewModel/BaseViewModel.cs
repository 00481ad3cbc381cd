/*
 * Base class for view models that raises PropertyChanged so bindings refresh when a derived class
 * reports a property name; ComVisible exposes it to COM.
 */
using System.ComponentModel;

namespace LyncAddOn.ViewModel
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propName)
        {
            // With no subscribers, nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
