/*
 * Settings shared by every widget. Name defaults to a new GUID string per instance.
 * UseAvailableSpace is true unless a subclass overrides it.
 */
using System;
using XRest.UI_Widget.Bindable.Types;

namespace XRest.UI_Widget.Bindable.WidgetSettings
{ 
    public abstract class BaseWidgetSettings
    {
        public string Name { get; set; } = Guid.NewGuid().ToString();
        public decimal? Width { get; set; }
        public decimal? Height { get; set; }
        public virtual bool UseAvailableSpace { get; set; } = true;
        public BindableData[] ExtraBindings { get; set; }
    }
}
