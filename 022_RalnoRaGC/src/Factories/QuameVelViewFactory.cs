using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    /// <summary>
    /// Appends the SMS (QuameVel) view; the view model must be a QuameVelViewModel.
    /// </summary>
    public class QuameVelViewFactory : ViewFactory
    {
        public QuameVelViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new QuameVelView((QuameVelViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
