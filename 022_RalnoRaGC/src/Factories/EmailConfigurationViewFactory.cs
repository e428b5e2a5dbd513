/*
 * Creates the email configuration view for a view model and registers it with the view manager
 * before returning it. The view model passed in must be an EmailConfigurationViewModel, or the
 * cast throws InvalidCastException.
 */
using System;
using RalnoRa.Framework;

namespace Factories
{
    public class EmailConfigurationViewFactory : ViewFactory
    {
        public EmailConfigurationViewFactory(IViewManager manager) : base(manager)
        {

        }


        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            RalnoRa.GC.Views.EmailConfigurationView View = new RalnoRa.GC.Views.EmailConfigurationView((RalnoRa.ViewModel.EmailConfigurationViewModel)ViewModel);
            this.ViewManager.AppendView(ViewModel, View);
            return View;
        }
    }
}
