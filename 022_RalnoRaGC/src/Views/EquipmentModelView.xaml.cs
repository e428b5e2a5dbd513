/*
 * Hosts an equipment-model editing screen as an entity window whose ribbon and DataContext come
 * from the EquipmentModelViewModel given at construction. Show either starts a new entity or loads
 * a given EquipmentModel, rebinding the DataContext first. Close marks the hosting docking panel
 * closed, notifies the view model, then raises ViewClosed carrying the view id.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Framework;
using DevExpress.Xpf.Grid;
using RalnoRa.Entities;
using DevExpress.XtraPrinting;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    public partial class EquipmentModelView : UserControl, IView<EquipmentModelViewModel>
    {
        EquipmentModelViewModel _viewModel;
        public EquipmentModelView(EquipmentModelViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            this.DataContext = _viewModel;
        }

        public object Ribbon
        {
            get { return this.MainRibbon; }
        }

        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.Entity; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public EquipmentModelViewModel ViewModel { get { return _viewModel; } }
        ViewModelBase IView.ViewModel { get { return _viewModel; } }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;
        public void Close()
        {
            // If the parent is not a DocumentPanel, the cast throws and is swallowed, so the view
            // model and ViewClosed listeners are still notified.
            try { ((DevExpress.Xpf.Docking.DocumentPanel)this.Parent).Closed = true; }
            catch (Exception) { }
            _viewModel.OnViewClosed();
            OnViewClosed();
        }
        void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                var e = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, e);
            }
        }

        public void SetBinding()
        {
            this.DataContext = _viewModel;
        }

        public void Show()
        {
            SetBinding();
            this.Visibility = Visibility.Visible;
            _viewModel.NewEntity(null);
        }
        public void Show(object Entity)
        {
            SetBinding();
            // A non-EquipmentModel argument throws InvalidCastException here, while null passes
            // the cast unchanged.
            _viewModel.SetEquipmentModel((EquipmentModel)Entity);
            this.Visibility = Visibility.Visible;
        }

        private void ComboButtonBox_EventButtonClick(object sender, RoutedEventArgs e)
        {
            // The combo box's button clears the selected brand through the view model.
            _viewModel.ClearBrand();
        }
    }
}
