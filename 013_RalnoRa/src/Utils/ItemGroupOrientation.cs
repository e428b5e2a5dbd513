namespace RalnoRa.Utils
{
    public enum ItemGroupOrientation
    {
        Vertical,
        Horizontal
    }
}
