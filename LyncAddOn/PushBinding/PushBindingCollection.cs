/*
 * Keeps PushBinding items tied to one target object and, when items are added, hooks each one to
 * that target through SetupTargetBinding. Only the constructor taking a target subscribes to
 * collection changes; with the parameterless constructor TargetObject stays null and added items
 * are not set up.
 */
using System.Collections.Specialized;
using LyncAddOn.PushBinding;
using System.Windows;

namespace LyncAddOn.PushBinding
{
    public class PushBindingCollection : FreezableCollection<PushBinding>
    {
        public PushBindingCollection()
        {
        }

        public PushBindingCollection(DependencyObject targetObject)
        {
            this.TargetObject = targetObject;
            ((INotifyCollectionChanged)this).CollectionChanged += new NotifyCollectionChangedEventHandler(CollectionChanged);
        }

        /// <summary>
        /// Only Add actions are handled; removed or replaced bindings are left as they are.
        /// </summary>
        void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (PushBinding item in e.NewItems)
                {
                    item.SetupTargetBinding(this.TargetObject);
                }
            }
        }

        public DependencyObject TargetObject
        {
            get;
            private set;
        }
    }
}
