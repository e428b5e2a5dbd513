/*
 * Contracts shared by views and the objects that manage them. A view shows, closes and raises
 * ViewClosed. A view config saves and loads its layout. A view manager registers, preloads,
 * caches, shows and looks up views by ViewId. ViewId is the key that ties these together, and
 * ReplaceViewId renames that key.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa.Framework
{

	public enum ModeOfBinding {
		TwoWay,
		OneWay,
		OneTime,
		OneWayToSource,
		Default
	}

	public delegate void ViewClosureRequestEventHandler(object sender, ViewClosureRequestEventArgs e);
	
	
	public interface IView
	{
		event EventHandler<ViewClosedEventArgs> ViewClosed;
		object Ribbon { get; }
		string ViewId { get; }

		void Show();
		void Show(object Entity);
		void Close();
		WindowTypes Type { get; }

		/// <summary>
		/// O viewModel é a representação da página no estado actual desta, em termos presentacionais.
		/// </summary>
		ViewModelBase ViewModel { get; }
	}

	/// <summary>
	/// Narrows ViewModel to VM by hiding the base member. An implementing class must supply both
	/// the IView property and the IView&lt;VM&gt; property, usually one of them explicitly. Callers
	/// get the typed one only through an IView&lt;VM&gt; reference.
	/// </summary>
	public interface IView<VM>:IView    where VM: ViewModelBase
    {
		VM ViewModel { get; }
	}

	/// <summary>
	/// Starts at 1, so default(LoadSettingsMode), which is 0, names no mode. LoadSettings defaults
	/// its argument to All.
	/// </summary>
	public enum LoadSettingsMode
	{
		All = 1,
		RestoreDefault = 2,
		LayoutOnly = 3
	}

	public interface IViewConfig{
		IView Iview { get; }
		object RootGroup { get; }
		EntityModelSettings DefaultSettings { get; }
		object ExtraFieldsPanel { get; }
		bool AllowIncludeReports{get;}
		object DockLayoutManager { get; }
		ViewModelBase ViewModelBase { get; }
		void SaveSettings();
		void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All);
	}

	public interface IViewManager
	{
		void AppendView (ViewModelBase ViewModel, IView view);
		void RegisterView (IView view);
		bool ViewExists(string ViewId);
		void ShowView(string ViewId, object EntityObject);
		IView GetView(string ViewId);

		/// <summary>
		/// Shows the new view.
		/// </summary>
		/// <param name="EntityObject">Entity object.</param>
		/// <param name="view">View.</param>
		void ShowNewView(object EntityObject, IView view);
		void PreloadView (ViewModelBase ViewModel, IView view);
		void ShowCachedView (string ViewId, object EntityObject);
		void ReplaceViewId(string oldViewId, string newViewId);
		List<IView> GetLoadedViews();
	}

}
