using System;
using DevExpress.Xpf.Core;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The calculator window of the ribbon's tools (CalcViewFactory registers it): it holds the
    /// Calculator control, whose side panel button goes into the window's header once it is shown.
    /// </summary>
    public partial class CalcView : DXWindow, IView
    {
        private readonly CalcViewModel _viewModel;

        public CalcView(CalcViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            Title = viewModel.Title;
            Calculator calculator = new Calculator(viewModel, CalcType.Standard);
            Content = calculator;
            Loaded += (sender, e) => calculator.AddWindowHeaderButton(this);
            Closed += (sender, e) => ViewClosed?.Invoke(this, new ViewClosedEventArgs(_viewModel.ViewId));
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon => null;

        public string ViewId => _viewModel.ViewId;

        public void Show(object Entity)
        {
            Show();
        }

        public WindowTypes Type => WindowTypes.None;

        public ViewModelBase ViewModel => _viewModel;
    }
}
