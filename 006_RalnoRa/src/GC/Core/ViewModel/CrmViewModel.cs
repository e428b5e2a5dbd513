using System;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The CRM screen's view model (the ribbon's CRM button, registered with CrmViewFactory): a customer's code was
    /// changed (on the customer or its contacts), so the CRM views show it under the new code. It has no record,
    /// presenter or ribbon of its own.
    /// </summary>
    public class CrmViewModel : ViewModelBase
    {
        public static event EventHandler<CustomerKeyIdEditedArgs> CustomerKeyIdEdited;

        public static void OnCustomerKeyIdEdited(object sender, CustomerKeyIdEditedArgs args)
        {
            CustomerKeyIdEdited?.Invoke(sender, args);
        }

        public override Type ModelType { get { return typeof(CrmViewModel); } }

        public override string Title { get { return Language.Translate(30072); } }

        public override MenuGroups Menu { get { return null; } }

        public override PresenterBase BasePresenter { get { return null; } }

        public override object BaseModel { get { return null; } }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }
    }
}
