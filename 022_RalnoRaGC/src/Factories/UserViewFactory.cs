/*
 * Creates a UserView for a UserViewModel, appends it to the view manager under that view model and
 * returns it.
 */
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class UserViewFactory : ViewFactory
    {
        public UserViewFactory(IViewManager manager)
            : base(manager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // A view model of any other type makes this cast throw.
            UserView UserView = new UserView((UserViewModel)ViewModel);
            this.ViewManager.AppendView(ViewModel, (IView)UserView);
            return (IView)UserView;
        }
    }
}
