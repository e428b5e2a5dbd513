namespace XRest.UI_Widget.Bindable.Builder
{
    /// <summary>A stage of XDWindowBuilder from which the window can be shown (all containers closed).</summary>
    public interface IShowableBuilder
    {
        void Show();

        void Prepare();
    }

    /// <summary>Whether XDWindowBuilder shows a window (returns at once) or runs a modal dialog.</summary>
    public enum ViewType
    {
        Window,
        Dialog
    }
}
