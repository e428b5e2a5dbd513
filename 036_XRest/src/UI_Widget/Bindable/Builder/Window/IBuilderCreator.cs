using XRest.UI_Widget.Bindable.Builder.Buttons;
using XRest.UI_Widget.Bindable.Builder.Containers;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.Builder.Window
{
    // The first stages of XDWindowBuilder, in call order: Create().Window()|Dialog(), .Properties(...),
    // .Buttons() and the button stages, then .Content(...) with the containers.

    public interface IBuilderCreator
    {
        IWindowProperties Window();

        IWindowProperties Dialog();
    }

    public interface IWindowProperties
    {
        IWindowButtons Properties(WindowProperties properties);
    }

    public interface IWindowButtons
    {
        IButtonConfigurationStart Buttons();
    }

    public interface IMainBuilder
    {
        IContainerBuilder Content(BoxSettings boxSettings);
    }
}
