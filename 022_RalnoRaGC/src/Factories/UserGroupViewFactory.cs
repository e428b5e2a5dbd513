/*
 * Creates the user group view for a view model and registers it with the view manager, passing
 * along the optional menu groups given at construction.
 */
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class UserGroupViewFactory : ViewFactory
    {
        private MenuGroups _menu;
        
        public UserGroupViewFactory(IViewManager manager)
            : base(manager)
        {
            this._menu = null;
        }

        public UserGroupViewFactory(IViewManager manager, MenuGroups menu)
            : base(manager)
        {
            this._menu = menu;
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The view model must be a UserGroupViewModel or the cast throws. _menu is null when
            // the one-argument constructor was used.
            UserGroupView UserGroupView = new UserGroupView((UserGroupViewModel)ViewModel, this._menu);
            this.ViewManager.AppendView(ViewModel, (IView)UserGroupView);
            return (IView)UserGroupView;
        }
    }
}
