using System;
using Gtk;

namespace XRest
{
    /// <summary>A widget of the POS's own set, as the data request screens place it.</summary>
    public interface IWidgetXD
    {
        string Name { get; set; }

        int WidthRequest { get; set; }

        int HeightRequest { get; set; }

        Widget GetWidget();
    }

    /// <summary>A widget that edits one value: its value, whether it takes input, and the value's check.</summary>
    public interface IEditorWidgetXD : IWidgetXD
    {
        event EventHandler<EditValueChangedEventArgs> EditValueChanged;

        object EditValue { get; set; }

        bool IsEnabled { get; set; }

        Func<object, bool> Validate { get; set; }
    }
}
