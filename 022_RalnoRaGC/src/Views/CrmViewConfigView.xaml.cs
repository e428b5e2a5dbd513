/*
 * A configuration window for choosing which CRM panels are visible and in what order. Its buttons
 * call the CrmViewConfigViewModel that it creates. The view model's OrderChanged and PanelMoved
 * events push its selected nodes back into the two grids. The window is also an IProvider
 * registered with SubscriberManager from construction until close. After a successful save it
 * notifies subscribers of CrmViewConfig with a reload action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using RalnoRa.GC.Utils;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views
{
	/// <summary>
	/// Interaction logic for CrmViewConfigView.xaml
	/// </summary>
	public partial class CrmViewConfigView : DXWindow, IProvider
	{
		/// <summary>
		/// Each window instance gets its own new GUID as its provider key.
		/// </summary>
		private readonly string _providerKey = Guid.NewGuid().ToString();
		private List<ISubscriber> _subscribers = new List<ISubscriber>();
		/// <summary>
		/// The only type this provider announces is CrmViewConfig.
		/// </summary>
		private readonly List<Type> _providingTypes = new List<Type>() { typeof(CrmViewConfig) };

		private DXToolWindow _dXToolWindow;
		private CrmViewConfigViewModel _viewModel;

		public CrmViewConfigView()
		{
			_dXToolWindow = new DXToolWindow(this, new DXToolWindowStyle()
			{
				IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/panel_config.png",
				IconPathType = UriKind.Absolute,
			});

			InitializeComponent();

			// The handlers are wired before the view model is created and before the DataContext
			// is set in Loaded, so the first ItemsSource assignment is already caught.
			this.uiAvailableViews.ItemsSourceChanged += uiAvailableViews_ItemsSourceChanged;
			this.uiVisibleViews.ItemsSourceChanged += uiVisibleViews_ItemsSourceChanged;

			_viewModel = new CrmViewConfigViewModel();
			_viewModel.OrderChanged += _viewModel_OrderChanged;
			_viewModel.PanelMoved += _viewModel_PanelMoved;

			this.Loaded += CrmViewConfigView_Loaded;
			this.Closed += CrmViewConfigView_Closed;

			// Registering in the constructor pairs with the Detach in the Closed handler. A window
			// that is never closed stays registered.
			SubscriberManager.Attach(this);
		}

		void CrmViewConfigView_Closed(object sender, EventArgs e)
		{
			SubscriberManager.Detach(this);
			// The handler unhooks itself, and the tool window helper is disposed once the window
			// is closed.
			this.Closed -= CrmViewConfigView_Closed;

			_dXToolWindow.Dispose();
		}

		/// <summary>
		/// After a panel moves between lists, the emptied selection on either side falls back to
		/// that list's last item when the list is not empty. Both grids then get the view model's
		/// selection as both SelectedItem and CurrentItem.
		/// </summary>
		private void _viewModel_PanelMoved(object sender, EventArgs e)
		{
			if(_viewModel.SelectedVisibleNode == null && _viewModel.VisiblePanels.Count > 0)
			{
				_viewModel.SelectedVisibleNode = _viewModel.VisiblePanels.Last();
			}

			if(_viewModel.SelectedAvailableNode == null && _viewModel.AvailablePanels.Count > 0)
			{
				_viewModel.SelectedAvailableNode = _viewModel.AvailablePanels.Last();
			}

			this.uiVisibleViews.SelectedItem = _viewModel.SelectedVisibleNode;
			this.uiVisibleViews.CurrentItem = _viewModel.SelectedVisibleNode;
			this.uiAvailableViews.SelectedItem = _viewModel.SelectedAvailableNode;
			this.uiAvailableViews.CurrentItem = _viewModel.SelectedAvailableNode;
		}

		private void _viewModel_OrderChanged(object sender, EventArgs e)
		{
			this.uiVisibleViews.SelectedItem = _viewModel.SelectedVisibleNode;
			this.uiVisibleViews.CurrentItem = _viewModel.SelectedVisibleNode;
		}

		private void uiVisibleViews_ItemsSourceChanged(object sender, ItemsSourceChangedEventArgs e)
		{

		}

		private void uiAvailableViews_ItemsSourceChanged(object sender, ItemsSourceChangedEventArgs e)
		{
			// Every time the available grid gets a new items source, all tree nodes are expanded
			// again.
			uiAvailableViews.View.ExpandAllNodes();
		}

		void CrmViewConfigView_Loaded(object sender, RoutedEventArgs e)
		{
			// The DataContext is set only once the window has loaded, so bindings resolve against
			// the view model from then on.
			this.DataContext = _viewModel;
		}

		private void DXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				RalnoRa.GC.Utils.Utils.FocusNext();
			}
		}

		private void MoveUp_Click(object sender, RoutedEventArgs e)
		{
			_viewModel.MoveOrderUp();
		}

		private void MoveDown_Click(object sender, RoutedEventArgs e)
		{
			_viewModel.MoveOrderDown();
		}

		private void MoveLeft_Click(object sender, RoutedEventArgs e)
		{
			_viewModel.MoveToAvailablePanels();
		}

		private void MoveRight_Click(object sender, RoutedEventArgs e)
		{
			_viewModel.MoveToVisiblePanels();
		}

		private void btOk_Click(object sender, RoutedEventArgs e)
		{
			// The window closes and subscribers are told to reload only when Save returns true.
			// Otherwise the dialog stays open.
			if (_viewModel.Save())
			{
				Notify(typeof(CrmViewConfig), _viewModel.CrmViewConfig, NotifyingAction.Reload);
				this.DialogResult = true;
			}
		}

		private void btCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}


		public string ProviderKey
		{
			get
			{
				return _providerKey;
			}
		}

		public IList<ISubscriber> Subscribers
		{
			get
			{
				return _subscribers;
			}
			set
			{
				// The setter casts to List<ISubscriber>, so any other IList implementation throws
				// InvalidCastException.
				_subscribers = (List<ISubscriber>)value;
			}
		}

		public IEnumerable<System.Type> ProvidingTypes
		{
			get
			{
				return _providingTypes;
			}
		}

		public void Notify(Type notifyingType, object entity, NotifyingAction action)
		{
			// Only subscribers whose SubscribingTypes include the notifying type receive Update,
			// in attach order.
			foreach (ISubscriber subscriber in _subscribers)
			{
				if (subscriber.SubscribingTypes.Contains(notifyingType))
				{
					subscriber.Update(notifyingType, entity, action);
				}
			}
		}

		public void Attach(ISubscriber subscriber)
		{
			// Duplicates are found by SubscriberKey, so a second subscriber with an existing key
			// is ignored.
			if (!_subscribers.Exists(x => x.SubscriberKey == subscriber.SubscriberKey))
			{
				_subscribers.Add(subscriber);
			}
		}

		public void Detach(ISubscriber subscriber)
		{
			// Removal goes through List.Remove, which matches by Equals rather than by
			// SubscriberKey.
			_subscribers.Remove(subscriber);
		}
	}
}
