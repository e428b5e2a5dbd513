using XRest.UI_Widget.Bindable.Builder.Window;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.Builder.Buttons
{
    // The button stages of XDWindowBuilder: the exit button and the primary (default) button once each, in
    // either order, and any number of further buttons (Execute), closed by GenerateButtons.

    public interface IButtonConfigurationStart
    {
        IButtonConfigurationAfterExit Exit();

        IButtonConfigurationAfterPrimary Primary(ButtonSettings settings);

        IMainBuilder GenerateButtons();
    }

    public interface IButtonConfigurationAfterExit
    {
        IButtonConfigurationAfterBoth Primary(ButtonSettings settings);

        IButtonConfigurationAfterExit Execute(ButtonSettings settings);

        IMainBuilder GenerateButtons();
    }

    public interface IButtonConfigurationAfterPrimary
    {
        IButtonConfigurationAfterBoth Exit();

        IButtonConfigurationAfterPrimary Execute(ButtonSettings settings);

        IMainBuilder GenerateButtons();
    }

    public interface IButtonConfigurationAfterBoth
    {
        IButtonConfigurationAfterBoth Execute(ButtonSettings settings);

        IMainBuilder GenerateButtons();
    }
}
