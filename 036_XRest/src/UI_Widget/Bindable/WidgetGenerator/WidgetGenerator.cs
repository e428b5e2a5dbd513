/*
 * Maps settings types to the generators that build GTK widgets for them, all sharing one binding
 * control. Load creates and binds the generators and must run before GetWidget. GetWidget then
 * names the widget and applies width and height from the settings. Dispose releases the generators
 * and clears the shared state.
 */
using Gtk;
using System;
using System.Collections.Generic;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator
{
    /// <summary>
    /// Generates Widgets from Widget Settings
    /// </summary>
    internal class WidgetGenerator : IDisposable
    {
        /// <summary>
        /// Null until Load runs and again after Dispose; keyed by the type the caller passes rather
        /// than looked up by inheritance.
        /// </summary>
        private Dictionary<Type, IWidgetGenerator> _widgetGenerators;
        private IBindingControl _bindableWindow;

        public WidgetGenerator(IBindingControl bindableWindow)
        {
            _bindableWindow = bindableWindow;
        }

        public void Load()
        {
            // The base and derived combo box settings map to different generators, so the type the
            // caller passes decides which one runs.
            _widgetGenerators = new Dictionary<Type, IWidgetGenerator>
            {
                { typeof(ButtonSettings), new ButtonGenerator() },
                { typeof(CalendarSettings), new CalendarGenerator() },
                { typeof(CheckBoxSettings), new CheckBoxGenerator() },
                { typeof(BaseComboBoxSettings), new ComboBoxGenerator() },
                { typeof(ComboBoxSettings), new ComboBox3Generator() },
                { typeof(EntrySettings), new EntryGenerator() },
                { typeof(GridViewSettings), new GridViewGenerator() },
                { typeof(LabelSettings), new LabelGenerator() },
                { typeof(NativeWidgetSettings), new NativeWidgetGenerator() },
                { typeof(RuleSettings), new RuleGenerator() },
                { typeof(SpaceSettings), new SpaceGenerator() },
                { typeof(TextBoxSettings), new TextBoxGenerator() },
                { typeof(ImageSettings), new ImageGenerator() },
                { typeof(ColorPickerSettings), new ColorPickerGenerator() },
                { typeof(FontPickerSettings), new FontPickerGenerator() },
            };

            // Each generator is bound to the same control, which generators such as
            // TextBoxGenerator use for data binding.
            foreach (KeyValuePair<Type, IWidgetGenerator> keyValues in _widgetGenerators)
            {
                keyValues.Value.BoundTo(_bindableWindow);
            }
        }

        public Widget GetWidget(Type type, BaseWidgetSettings settings)
        {
            // This also throws when Load has not run, or after Dispose.
            if (_widgetGenerators is null || !_widgetGenerators.ContainsKey(type))
            {
                throw new ArgumentException($"Widget generator for type {type} is not registered");
            }

            Widget widget = _widgetGenerators[type].Generate(settings);
            widget.Name = settings.Name;

            // A positive request already set by the generator becomes the fallback for SetWidth
            // and SetHeight; sizes from the settings take precedence, and with neither the request
            // is left alone.
            PositioningHelper.SetWidth(_bindableWindow, settings, widget, widget.WidthRequest > 0 ? widget.WidthRequest : null);
            PositioningHelper.SetHeight(_bindableWindow, settings, widget, widget.HeightRequest > 0 ? widget.HeightRequest : null);
            return widget;
        }

        /// <summary>
        /// Requires Load to have run, since the generator map is read here without a null check.
        /// </summary>
        public void Dispose()
        {
            foreach (IWidgetGenerator item in _widgetGenerators.Values)
            {
                item.Dispose();
            }
            _widgetGenerators.Clear();
            _widgetGenerators = null;
            _bindableWindow = null;
        }
    }
}
