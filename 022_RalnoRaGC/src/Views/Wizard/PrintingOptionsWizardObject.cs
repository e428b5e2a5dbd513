using System;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The print step of a wizard: the print jobs (Args.PrintLayoutOpts, filled by the wizard before the step shows)
    /// and how the print options control shows them (Args.Controls).
    /// </summary>
    public class PrintingOptionsWizardObject : IWizardObject
    {
        public PrintingOptionsWizardObject(WizardBarItem barItem)
        {
            KeyId = barItem.KeyId;
            BarItem = barItem;
        }

        public IWizardSlide CreateNew()
        {
            return new PrintingOptionsWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(PrintingOptionsWizardSlide);
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public PrintLayoutOptsRequestEventArgs Args { get; set; }

        /// <summary>
        /// The print jobs take the document type's layout (the one it names, else the default one
        /// of the args' layout path).
        /// </summary>
        public void SetPrintDefaults(RalnoRa.Entities.XConfigDocumentsTypesBE docType)
        {
            if (Args == null || docType == null)
                return;
            RalnoRa.Utils.Printing.Layout layout = RalnoRa.GC.Core.Utils.Extensions.GetDefaultLayout(new RalnoRa.GC.Core.Presenter.LayoutPresenter().GetAll(Args.LayoutPath), docType);
            Args.PrintLayoutOpts.ForEach(x => x.Layout = layout);
        }
    }
}
