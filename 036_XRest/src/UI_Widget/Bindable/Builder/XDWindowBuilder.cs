/*
 * A fluent builder that assembles a bindable window step by step. One instance implements every
 * step interface, and most methods return `this` typed as the next step, so the compiler limits
 * which calls may follow. Layout calls go straight to the wrapped window. The builder keeps only
 * the view type, the exit flag, the primary command name and the button list, and hands the last
 * three over in GenerateButtons. Containers are opened by Box, Frame, TabControl or Tab and closed
 * by the matching Generate call. Show checks construction and then displays the window.
 */
using System.Collections.Generic;
using RalnoRa.Framework;
using XRest.UI_Widget.Bindable.Builder.Buttons;
using XRest.UI_Widget.Bindable.Builder.Containers;
using XRest.UI_Widget.Bindable.Builder.Window;
using XRest.UI_Widget.Bindable.Types;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.Builder
{
	public class XDWindowBuilder<TBindableBase>
		: IBuilderCreator,
			IWindowProperties,
			IWindowButtons,
			IButtonConfigurationStart,
			IButtonConfigurationAfterExit,
			IButtonConfigurationAfterPrimary,
			IButtonConfigurationAfterBoth,
			IMainBuilder,
			IBoxComplete,
			IBoxBuilder,
			IContainerBuilder,
			IShowableBuilder,
			ITabControlComplete,
			ITabBuilder,
			ITabComplete,
			ITabControlBuilder
		where TBindableBase : BindableBase
	{
		/// <summary>
		/// Every layout call is forwarded to this window; the builder itself creates no widgets.
		/// </summary>
		private readonly XDBindableWindow<TBindableBase> _bindableWindow;

		/// <summary>
		/// Primary and Execute buttons are collected here in call order. The exit button is not
		/// stored in this list; the _hasExitButton flag records it.
		/// </summary>
		private readonly List<ButtonSettings> _buttons = new List<ButtonSettings>();

		/// <summary>
		/// The constructor is private, so instances come only from Create, which exposes just the
		/// IBuilderCreator view.
		/// </summary>
		private XDWindowBuilder(XDBindableWindow<TBindableBase> bindableWindow)
		{
			_bindableWindow = bindableWindow;
		}

		/// <summary>
		/// Set by Window or Dialog; Show reads it to choose between ShowAll and Run.
		/// </summary>
		private ViewType _viewType;
		private bool _hasExitButton;
		/// <summary>
		/// Stays null when no primary button was configured, and is passed to SetWindowButtons as
		/// it is.
		/// </summary>
		private string _primaryCommandName;

		public static IBuilderCreator Create(XDBindableWindow<TBindableBase> bindableWindow)
		{
			return new XDWindowBuilder<TBindableBase>(bindableWindow);
		}

		public IWindowProperties Window()
		{
			_viewType = ViewType.Window;
			return this;
		}

		public IWindowProperties Dialog()
		{
			_viewType = ViewType.Dialog;
			return this;
		}

		/// <summary>
		/// BuildWindow runs immediately, so the properties are applied before any buttons or
		/// content.
		/// </summary>
		public IWindowButtons Properties(WindowProperties properties)
		{
			_bindableWindow.BuildWindow(properties);
			return this;
		}

		public IButtonConfigurationStart Buttons()
		{
			return this;
		}

		public IButtonConfigurationAfterExit Exit()
		{
			_hasExitButton = true;
			return this;
		}

		/// <summary>
		/// Has the same effect as the public Exit, but the return type records that a primary
		/// button already exists. For example, Primary(...) and then Exit() yields
		/// IButtonConfigurationAfterBoth.
		/// </summary>
		IButtonConfigurationAfterBoth IButtonConfigurationAfterPrimary.Exit()
		{
			_hasExitButton = true;
			return this;
		}

		public IButtonConfigurationAfterPrimary Primary(ButtonSettings settings)
		{
			BindPrimaryButton(settings);
			return this;
		}

		/// <summary>
		/// Reached after Exit, so a primary button added here leaves the chain at the stage where
		/// both are set.
		/// </summary>
		IButtonConfigurationAfterBoth IButtonConfigurationAfterExit.Primary(ButtonSettings settings)
		{
			BindPrimaryButton(settings);
			return this;
		}

		/// <summary>
		/// The primary button is recorded twice: its bound command name is kept separately, and its
		/// settings also go into _buttons.
		/// </summary>
		private void BindPrimaryButton(ButtonSettings settings)
		{
			_primaryCommandName = settings.BindClickedTo;
			_buttons.Add(settings);
		}

		/// <summary>
		/// Adds a further button without touching the exit flag or the primary name; the return
		/// type keeps the caller at its current stage.
		/// </summary>
		public IButtonConfigurationAfterExit Execute(ButtonSettings settings)
		{
			_buttons.Add(settings);
			return this;
		}

		IButtonConfigurationAfterBoth IButtonConfigurationAfterBoth.Execute(ButtonSettings settings)
		{
			_buttons.Add(settings);
			return this;
		}

		IButtonConfigurationAfterPrimary IButtonConfigurationAfterPrimary.Execute(ButtonSettings settings)
		{
			_buttons.Add(settings);
			return this;
		}

		/// <summary>
		/// ToArray copies the list as it stands at this call.
		/// </summary>
		public IMainBuilder GenerateButtons()
		{
			_bindableWindow.SetWindowButtons(_hasExitButton, _primaryCommandName, _buttons.ToArray());
			return this;
		}

		public IContainerBuilder Content(BoxSettings boxSettings)
		{
			_bindableWindow.SetOrientation(boxSettings);
			return this;
		}

		/// <summary>
		/// The same append call is made from the container, tab and box stages; only the returned
		/// step differs.
		/// </summary>
		public IContainerBuilder Widget(BaseWidgetSettings settings)
		{
			_bindableWindow.AppendWidget(settings, null, true);
			return this;
		}

		ITabBuilder ITabBuilder.Widget(BaseWidgetSettings settings)
		{
			_bindableWindow.AppendWidget(settings, null, true);
			return this;
		}

		IBoxBuilder IBoxBuilder.Widget(BaseWidgetSettings settings)
		{
			_bindableWindow.AppendWidget(settings, null, true);
			return this;
		}

		ITabBuilder ITabBuilder.WidgetPair(LabelSettings labelSettings, BaseWidgetSettings settings, WidgetPairSettings pairSettings)
		{
			_bindableWindow.AppendLabelWidgetPair(labelSettings, settings, pairSettings);
			return this;
		}

		public IContainerBuilder WidgetPair(LabelSettings labelSettings, BaseWidgetSettings settings, WidgetPairSettings pairSettings)
		{
			_bindableWindow.AppendLabelWidgetPair(labelSettings, settings, pairSettings);
			return this;
		}

		IBoxBuilder IBoxBuilder.WidgetPair(LabelSettings labelSettings, BaseWidgetSettings settings, WidgetPairSettings pairSettings)
		{
			_bindableWindow.AppendLabelWidgetPair(labelSettings, settings, pairSettings);
			return this;
		}

		ITabBuilder ITabBuilder.Space(SpaceSettings spaceSettings)
		{
			_bindableWindow.AppendSpace(spaceSettings);
			return this;
		}

		public IContainerBuilder Space(SpaceSettings spaceSettings)
		{
			_bindableWindow.AppendSpace(spaceSettings);
			return this;
		}

		IBoxBuilder IBoxBuilder.Space(SpaceSettings spaceSettings)
		{
			_bindableWindow.AppendSpace(spaceSettings);
			return this;
		}

		/// <summary>
		/// Each Box, Frame, TabControl or Tab call pushes a container on the window. The matching
		/// Generate call pops it, so calls must pair up for nesting to close correctly.
		/// </summary>
		ITabBuilder ITabBuilder.Box(BoxSettings boxSettings)
		{
			_bindableWindow.PushNewBox(boxSettings);
			return this;
		}

		public IBoxBuilder Box(BoxSettings boxSettings)
		{
			_bindableWindow.PushNewBox(boxSettings);
			return this;
		}

		ITabBuilder ITabComplete.Box(BoxSettings boxSettings)
		{
			_bindableWindow.PushNewBox(boxSettings);
			return this;
		}

		ITabBuilder ITabBuilder.Frame(FrameSettings frameSettings)
		{
			_bindableWindow.PushNewFrame(frameSettings);
			return this;
		}

		public IBoxBuilder Frame(FrameSettings frameSettings)
		{
			_bindableWindow.PushNewFrame(frameSettings);
			return this;
		}

		ITabBuilder ITabComplete.Frame(FrameSettings frameSettings)
		{
			_bindableWindow.PushNewFrame(frameSettings);
			return this;
		}

		public ITabControlBuilder TabControl(TabControlSettings tabControlSettings)
		{
			_bindableWindow.PushNewNotebook(tabControlSettings);
			return this;
		}

		public ITabBuilder Tab(TabSettings tabSettings)
		{
			_bindableWindow.PushNewNotebookTab(tabSettings);
			return this;
		}

		/// <summary>
		/// Closing a box inside a tab returns ITabComplete, so the chain continues at tab level.
		/// </summary>
		ITabComplete ITabBuilder.GenerateBox()
		{
			_bindableWindow.PopBox();
			return this;
		}

		ITabComplete ITabBuilder.GenerateFrame()
		{
			_bindableWindow.PopFrame();
			return this;
		}

		IBoxComplete IBoxBuilder.GenerateFrame()
		{
			_bindableWindow.PopFrame();
			return this;
		}

		public IBoxComplete GenerateBox()
		{
			_bindableWindow.PopBox();
			return this;
		}

		public ITabComplete GenerateTab()
		{
			_bindableWindow.PopNotebookTab();
			return this;
		}

		ITabComplete ITabControlBuilder.GenerateTab()
		{
			_bindableWindow.PopNotebookTab();
			return this;
		}

		/// <summary>
		/// Pops the notebook pushed by TabControl, after its tabs have been closed with
		/// GenerateTab.
		/// </summary>
		ITabControlComplete ITabControlBuilder.GenerateTabControl()
		{
			_bindableWindow.PopNotebook();
			return this;
		}

		/// <summary>
		/// Prepare runs first, so the construction check happens before anything is displayed. A
		/// Window is shown with ShowAll, and any other view type goes through Run.
		/// </summary>
		public void Show()
		{
			Prepare();

			if (_viewType == ViewType.Window)
			{
				_bindableWindow.ShowAll();
				return;
			}

			_bindableWindow.Run();
		}

		/// <summary>
		/// Public, so construction can be checked without showing the window.
		/// </summary>
		public void Prepare()
		{
			_bindableWindow.CheckFinalConstruction();
		}
	}
}
