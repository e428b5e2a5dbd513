/*
 * Creates container widgets (box, frame, tab control, tab) by dispatching on ContainerType to a
 * generator that shares one binding control. Load must run before GetContainer or Dispose. After
 * generation, GetContainer stamps the settings' name on the widget and applies width and height
 * through PositioningHelper.
 */
using Gtk;
using System;
using System.Collections.Generic;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator
{
    public class ContainerGenerator
    {
        /// <summary>
        /// Null until Load runs and again after Dispose.
        /// </summary>
        private Dictionary<ContainerType, IWidgetGenerator> _containerGenerators;
        private IBindingControl _bindableWindow;
        public ContainerGenerator(IBindingControl bindableWindow)
        {
            _bindableWindow = bindableWindow;
        }

        public void Load()
        {
            // Each call builds fresh generators, and each one is then bound to the same window.
            _containerGenerators = new Dictionary<ContainerType, IWidgetGenerator>
            {
                { ContainerType.Box, new BoxGenerator() },
                { ContainerType.Frame, new FrameGenerator() },
                { ContainerType.TabControl, new TabControlGenerator() },
                { ContainerType.Tab, new TabGenerator() },
            };

            
            foreach (var pair in _containerGenerators)
            {
                pair.Value.BoundTo(_bindableWindow);
            }
        }

        public Widget GetContainer(ContainerType type, BaseWidgetSettings settings)
        {
            // Calling this before Load, or with a type that has no generator, raises the same
            // exception.
            if (_containerGenerators == null || !_containerGenerators.ContainsKey(type))
            {
                throw new Exception($"Widget generator for {type} is not registered");
            }
            var widget = _containerGenerators[type].Generate(settings);
            
            widget.Name = settings.Name;
            // The widget's own size request is passed on only when it is positive. For example,
            // GTK's unset value -1 becomes null, while 200 stays 200.
            PositioningHelper.SetWidth(_bindableWindow, settings, widget, widget.WidthRequest <= 0 ? null : (int?)widget.WidthRequest);
            PositioningHelper.SetHeight(_bindableWindow,settings, widget, widget.HeightRequest <= 0 ? null : (int?)widget.HeightRequest);
            return widget;
        }

        /// <summary>
        /// Disposes each generator, which clears its binding reference, and then drops the map and
        /// the window. After this, Load must run again before any use.
        /// </summary>
        public void Dispose()
        {
            foreach (var value in _containerGenerators.Values)
            {
                value.Dispose();
            }
            _containerGenerators.Clear();
            _containerGenerators = null;
            _bindableWindow = null;
        }
    }
}
