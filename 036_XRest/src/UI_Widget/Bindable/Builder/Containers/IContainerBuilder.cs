using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.Builder.Containers
{
    // The content stages of XDWindowBuilder. Each Box, Frame, TabControl and Tab opens a container that later
    // widgets go into, until its Generate... call closes it.

    /// <summary>The window's main box.</summary>
    public interface IContainerBuilder : IShowableBuilder
    {
        IContainerBuilder Widget(BaseWidgetSettings settings);

        IContainerBuilder WidgetPair(LabelSettings labelSettings, BaseWidgetSettings settings, WidgetPairSettings pairSettings = null);

        IContainerBuilder Space(SpaceSettings spaceSettings);

        IBoxBuilder Box(BoxSettings boxSettings);

        IBoxBuilder Frame(FrameSettings frameSettings);

        ITabControlBuilder TabControl(TabControlSettings tabControlSettings);
    }

    /// <summary>Inside a box or frame.</summary>
    public interface IBoxBuilder : IShowableBuilder
    {
        IBoxBuilder Widget(BaseWidgetSettings settings);

        IBoxBuilder WidgetPair(LabelSettings labelSettings, BaseWidgetSettings settings, WidgetPairSettings pairSettings = null);

        IBoxBuilder Space(SpaceSettings spaceSettings);

        IBoxBuilder Box(BoxSettings boxSettings);

        IBoxBuilder Frame(FrameSettings frameSettings);

        ITabControlBuilder TabControl(TabControlSettings tabControlSettings);

        IBoxComplete GenerateBox();

        IBoxComplete GenerateFrame();
    }

    /// <summary>A box or frame was closed: back in the container around it.</summary>
    public interface IBoxComplete : IBoxBuilder
    {
    }

    /// <summary>Inside a tab control: its tabs, then GenerateTabControl.</summary>
    public interface ITabControlBuilder
    {
        ITabBuilder Tab(TabSettings tabSettings);

        ITabComplete GenerateTab();

        ITabControlComplete GenerateTabControl();
    }

    /// <summary>A tab control was closed: back in the container around it.</summary>
    public interface ITabControlComplete : IBoxBuilder
    {
    }

    /// <summary>Inside a tab (or a box or frame of a tab).</summary>
    public interface ITabBuilder
    {
        ITabBuilder Widget(BaseWidgetSettings settings);

        ITabBuilder WidgetPair(LabelSettings labelSettings, BaseWidgetSettings settings, WidgetPairSettings pairSettings = null);

        ITabBuilder Space(SpaceSettings spaceSettings);

        ITabBuilder Box(BoxSettings boxSettings);

        ITabBuilder Frame(FrameSettings frameSettings);

        ITabComplete GenerateBox();

        ITabComplete GenerateFrame();

        ITabComplete GenerateTab();
    }

    /// <summary>A tab, or a box or frame of a tab, was closed: another box or frame, the next tab, or the end of the tab control.</summary>
    public interface ITabComplete : ITabControlBuilder
    {
        ITabBuilder Box(BoxSettings boxSettings);

        ITabBuilder Frame(FrameSettings frameSettings);
    }
}
