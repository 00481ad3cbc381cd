using System.Windows;
using System.Windows.Data;

namespace LyncAddOn.PushBinding
{
    /// <summary>
    /// Pushes a property of the target object (TargetProperty, which may be read-only) into
    /// the source that Path names on the target's DataContext, whenever the property changes.
    /// </summary>
    public class PushBinding : Freezable
    {
        public static readonly DependencyProperty TargetPropertyMirrorProperty =
            DependencyProperty.Register("TargetPropertyMirror", typeof(object), typeof(PushBinding));

        public static readonly DependencyProperty TargetPropertyListenerProperty =
            DependencyProperty.Register("TargetPropertyListener", typeof(object), typeof(PushBinding),
                new PropertyMetadata(null, OnTargetPropertyListenerChanged));

        public string TargetProperty { get; set; }

        public string Path { get; set; }

        private static void OnTargetPropertyListenerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.SetValue(TargetPropertyMirrorProperty, e.NewValue);
        }

        public void SetupTargetBinding(DependencyObject targetObject)
        {
            BindingOperations.SetBinding(this, TargetPropertyMirrorProperty,
                new Binding("DataContext." + Path) { Source = targetObject, Mode = BindingMode.OneWayToSource });
            BindingOperations.SetBinding(this, TargetPropertyListenerProperty,
                new Binding(TargetProperty) { Source = targetObject, Mode = BindingMode.OneWay });
        }

        protected override Freezable CreateInstanceCore()
        {
            return new PushBinding();
        }
    }
}
