namespace XRest.UI_Widget.Bindable.Types
{
    /// <summary>
    /// How the Width and Height of widget settings are read: as a percentage of the window's size, or as pixels of
    /// the base 1024x768 screen (scaled to the screen in use).
    /// </summary>
    public enum SizeUnits
    {
        Percentage,
        PercentageOfWindow = Percentage,
        ScaledPixels
    }
}

namespace XRest.UI_Widget.Bindable
{
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    public enum VerticalAlignment
    {
        Top,
        Middle,
        Bottom
    }
}
