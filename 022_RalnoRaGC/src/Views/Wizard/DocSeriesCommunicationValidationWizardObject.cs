/*
 * Carries the KeyId of a wizard step and an optional WizardBarItem. Each CreateNew call builds a
 * new DocSeriesCommunicationValidationWizardSlide from the KeyId alone. A null WizardBarItem
 * leaves KeyId as an empty string and BarItem null, instead of throwing.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Windows.Controls;
using RalnoRa.GC.Core;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Utils.WaitingDialog;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views.Wizard
{
    public class DocSeriesCommunicationValidationWizardObject : IWizardObject
    {
        public DocSeriesCommunicationValidationWizardObject(WizardBarItem barItem) : this(barItem != null ? barItem.KeyId : "")
        {
            this.BarItem = barItem;
        }

        public DocSeriesCommunicationValidationWizardObject(string keyId)
        {
            this.KeyId = keyId;
        }

        public IWizardSlide CreateNew()
        {
            return new DocSeriesCommunicationValidationWizardSlide(this.KeyId);
        }

        public Type GetSlideType()
        {
            return typeof(DocSeriesCommunicationValidationWizardSlide);
        }

        public string KeyId { get; set; }
        public WizardBarItem BarItem { get; set; }
    }

}
