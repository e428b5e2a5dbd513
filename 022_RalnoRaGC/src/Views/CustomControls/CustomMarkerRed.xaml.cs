/*
 * A GMap.NET map marker control that shows a title popup on hover and anchors itself at its bottom
 * centre. The constructor stores the marker, builds a label inside a popup, and wires the
 * handlers. Size changes reset the marker offset. Mouse enter and leave raise and lower the
 * marker's z-index and open and close the popup. Left button down and up capture and release the
 * mouse.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using System.Windows;

namespace RalnoRa.GC.Views.CustomControls
{
    public partial class CustomMarkerRed : UserControl
    {
        Popup Popup;
        Label Label;
        GMapMarker Marker;

        public CustomMarkerRed(GMapMarker marker, string title)
        {
            InitializeComponent();
            Marker = marker;

            Popup = new Popup();
            Label = new Label();

            Loaded += CustomMarkerDemo_Loaded;
            SizeChanged += CustomMarkerDemo_SizeChanged;
            MouseEnter += MarkerControl_MouseEnter;
            MouseLeave += MarkerControl_MouseLeave;
            MouseLeftButtonUp += CustomMarkerDemo_MouseLeftButtonUp;
            MouseLeftButtonDown += CustomMarkerDemo_MouseLeftButtonDown;

            // init info popup
            {
                // PlacementMode.Mouse positions the popup relative to the mouse pointer at the
                // moment it opens.
                Popup.Placement = PlacementMode.Mouse;

                Label.Background = Brushes.Blue;
                Label.Foreground = Brushes.White;
                Label.BorderBrush = Brushes.WhiteSmoke;
                Label.BorderThickness = new Thickness(2);
                Label.Padding = new Thickness(5);
                Label.FontSize = 22;
                Label.Content = title;

                Popup.Child = Label;
            }
        }

        private void CustomMarkerDemo_Loaded(object sender, RoutedEventArgs e)
        {
            // Freezing makes the image source read-only; the CanFreeze check avoids the exception
            // Freeze throws on a source that cannot be frozen.
            if (icon.Source.CanFreeze)
            {
                icon.Source.Freeze();
            }
        }

        private void CustomMarkerDemo_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Example: a 32x48 control gets offset (-16, -48), so the map point the marker sits on
            // lies at the control's bottom centre.
            Marker.Offset = new Point(-e.NewSize.Width / 2, -e.NewSize.Height);
        }

        private void CustomMarkerDemo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // While captured, mouse events keep reaching this control even if the pointer leaves
            // it, until the button is released.
            if (!this.IsMouseCaptured)
            {
                System.Windows.Input.Mouse.Capture(this);
            }
        }

        private void CustomMarkerDemo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                System.Windows.Input.Mouse.Capture(null);
            }
        }

        private void MarkerControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Reverses the +10000 from MouseEnter; the two handlers work as a pair, so the z-index
            // returns to its starting value.
            Marker.ZIndex -= 10000;
            Popup.IsOpen = false;
        }

        private void MarkerControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Lifts the hovered marker 10000 above its usual z-index so it and its popup sit above
            // neighbouring markers.
            Marker.ZIndex += 10000;
            Popup.IsOpen = true;
        }
    }
}
