// DevExpress WPF stand-in: DevExpress.Mvvm.UI (attached behaviors), plain WPF types with the members the back
// office's code and XAML use.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.Mvvm.UI.Interactivity
{
    /// <summary>A behavior attached to an element through <see cref="Interaction"/>.</summary>
    public abstract class Behavior : DependencyObject
    {
    }

    public static class Interaction
    {
        public static readonly DependencyProperty BehaviorsProperty = Dp.Attached<Behavior, ObservableCollection<Behavior>>("Behaviors");

        /// <summary>The element's behaviors; the collection is made the first time it is asked for, as XAML adds to it.</summary>
        public static ObservableCollection<Behavior> GetBehaviors(DependencyObject d)
        {
            if (d.GetValue(BehaviorsProperty) is not ObservableCollection<Behavior> behaviors)
                d.SetValue(BehaviorsProperty, behaviors = new ObservableCollection<Behavior>());
            return behaviors;
        }
    }
}

namespace DevExpress.Mvvm.UI
{
    public class EnumItemsSourceBehavior : Behavior
    {
        public Type EnumType { get; set; }
    }
}
