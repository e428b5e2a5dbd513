namespace XRest.UI_Widget.Bindable
{
    /// <summary>The direction in which a box, frame, tab or widget pair lays out its children.</summary>
    public enum ContentOrientation
    {
        Horizontal,
        Vertical
    }

    /// <summary>Where a spacer goes in its box: before the widgets (pushing them to the end) or after them.</summary>
    public enum SpaceLocation
    {
        Start,
        End
    }

    /// <summary>Where the widget of a label and widget pair goes: next to the label, or at the far end.</summary>
    public enum WidgetAlignment
    {
        Start,
        End
    }
}
