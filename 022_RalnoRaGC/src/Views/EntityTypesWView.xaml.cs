using System;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Ribbon;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The entity types screen (EntityTypesView over a new EntityTypesViewModel, its menu in the view's ribbon as the
    /// main window builds it) shown as a dialog: the customer's screen opens it to add a type, then reloads its types.
    /// The view model's closing request closes the window.
    /// </summary>
    public partial class EntityTypesWView : DXWindow
    {
        private readonly EntityTypesViewModel _viewModel = new EntityTypesViewModel();
        private readonly EntityTypesView _view;
        private bool _closed;

        public EntityTypesWView()
        {
            InitializeComponent();

            _view = new EntityTypesView(_viewModel);
            if (_viewModel.RibbonMenu != null)
            {
                RibbonBuilder.BuildRibbon(_view.Ribbon as RibbonControl, _viewModel.RibbonMenu, _viewModel.Menu.Caption, new Tuple<string, string>(_viewModel.ViewId, _viewModel.RibbonMenu.Caption), false);
            }
            _viewModel.ViewClosureRequest += (sender, e) =>
            {
                if (!_closed)
                    Close();
            };
            Title = _viewModel.Title;
            uiContent.Content = _view;
            _view.Show();
            Closed += (sender, e) =>
            {
                _closed = true;
                _view.Close();
            };
        }
    }
}
