/*
 * Attached boolean properties that let XAML turn on automatic repositioning of a Window whenever
 * its size changes. Setting either property on a Window adds or removes a static SizeChanged
 * handler. Non-window elements are ignored. One handler moves Left and Top by half of each size
 * difference. The other re-centres the window over its Owner. The two properties are independent,
 * so both handlers can be attached at once and run on the same resize.
 */
using System.Windows;

namespace RalnoRa.GC.Utils
{
    public class WindowScreenPosition
    {
        /// <summary>
        /// Defaults to false. The change callback wires the resize handler, so setting the value
        /// through SetOnSizeChangedMovePosition or XAML is what turns the behaviour on.
        /// </summary>
        static readonly DependencyProperty OnSizeChangedMovePositionProperty =
            DependencyProperty.RegisterAttached("OnSizeChangedMovePosition",
                                                typeof(bool),
                                                typeof(WindowScreenPosition),
                                                new UIPropertyMetadata(false, OnSizeChangedMovePositionPropertyChanged));

        public static bool GetOnSizeChangedMovePosition(DependencyObject obj)
        {
            return (bool)obj.GetValue(OnSizeChangedMovePositionProperty);
        }

        public static void SetOnSizeChangedMovePosition(DependencyObject obj, bool value)
        {
            obj.SetValue(OnSizeChangedMovePositionProperty, value);
        }

        /// <summary>
        /// WPF calls this only when the effective value changes. It re-reads the value from the
        /// window instead of e.NewValue: true subscribes the handler, and anything else
        /// unsubscribes it.
        /// </summary>
        static void OnSizeChangedMovePositionPropertyChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            if (element != null)
            {
                if (element is Window)
                {
                    var window = (Window)element;

                    if (window.GetValue(OnSizeChangedMovePositionProperty) as bool? == true)
                        window.SizeChanged += MovePositionOnWindowSizeChanged;
                    else
                        window.SizeChanged -= MovePositionOnWindowSizeChanged;
                }
            }
        }

        /// <summary>
        /// Shifts the window by half the change in each dimension, in the same direction as the
        /// change. For example, a width going from 400 to 600 adds 100 to Left, and a shrink from
        /// 600 to 400 subtracts 100.
        /// </summary>
        private static void MovePositionOnWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e != null && sender != null && sender is Window)
            {
                var window = (Window)sender;

                // These stay 0 when a reported size is not positive, as on a first layout where
                // PreviousSize is empty. The checks below then skip the move for that dimension.
                double actualWidthBefore = 0;
                double actualHeightBefore = 0;
                double actualWidthAfter = 0;
                double actualHeightAfter = 0;

                var previousSize = e.PreviousSize;
                if (previousSize.Width > 0)
                    actualWidthBefore = previousSize.Width;

                if (previousSize.Height > 0)
                    actualHeightBefore = previousSize.Height;

                var newSize = e.NewSize;
                if (newSize.Width > 0)
                    actualWidthAfter = newSize.Width;

                if (newSize.Height > 0)
                    actualHeightAfter = newSize.Height;

                // The shift happens only for a real, positive-to-positive width change whose new
                // width already equals ActualWidth, which filters out intermediate sizes that are
                // not the window's current one.
                if (e.WidthChanged && actualWidthBefore > 0 && actualWidthAfter > 0 && actualWidthBefore != actualWidthAfter)
                    if (actualWidthAfter == window.ActualWidth)
                        window.Left = window.Left + ((actualWidthAfter - actualWidthBefore) / 2);

                if (e.HeightChanged && actualHeightBefore > 0 && actualHeightAfter > 0 && actualHeightBefore != actualHeightAfter)
                    if (actualHeightAfter == window.ActualHeight)
                        window.Top = window.Top + ((actualHeightAfter - actualHeightBefore) / 2);
            }
        }

        static readonly DependencyProperty OnSizeChangedCenterOwnerProperty =
            DependencyProperty.RegisterAttached("OnSizeChangedCenterOwner",
                                                typeof(bool),
                                                typeof(WindowScreenPosition),
                                                new UIPropertyMetadata(false, OnSizeChangedCenterOwnerPropertyChanged));

        public static bool GetOnSizeChangedCenterOwner(DependencyObject obj)
        {
            return (bool)obj.GetValue(OnSizeChangedCenterOwnerProperty);
        }

        public static void SetOnSizeChangedCenterOwner(DependencyObject obj, bool value)
        {
            obj.SetValue(OnSizeChangedCenterOwnerProperty, value);
        }

        static void OnSizeChangedCenterOwnerPropertyChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            if (element != null)
            {
                if (element is Window)
                {
                    var window = (Window)element;

                    if (window.GetValue(OnSizeChangedCenterOwnerProperty) as bool? == true)
                        window.SizeChanged += CenterOwnerOnWindowSizeChanged;
                    else
                        window.SizeChanged -= CenterOwnerOnWindowSizeChanged;
                }
            }
        }

        /// <summary>
        /// Places the window's centre on the owner's centre. With Owner.Left 100, Owner.ActualWidth
        /// 800 and window ActualWidth 300, Left becomes 100 + 400 − 150 = 350. Top is computed the
        /// same way.
        /// </summary>
        private static void CenterOwnerOnWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e != null && sender != null && sender is Window)
            {
                var window = (Window)sender;

                // Nothing moves unless an Owner exists and both windows already have a positive
                // laid-out size, so a not-yet-measured window is left where it is.
                if (window.ActualWidth > 0 && window.ActualHeight > 0 && window.Owner != null && 
                    window.Owner.ActualWidth > 0 && window.Owner.ActualHeight > 0)
                {
                    window.Left = (window.Owner.Left + (window.Owner.ActualWidth / 2)) - (window.ActualWidth / 2);
                    window.Top = (window.Owner.Top + (window.Owner.ActualHeight / 2)) - (window.ActualHeight / 2);
                }
            }
        }
    }
}
