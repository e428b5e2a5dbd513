using System;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The covenant assignment wizard's options step: the covenant (CA) each chosen customer gets a copy of, its values
    /// checked and changed before the copies are made; the step's next button text is the one given.
    /// </summary>
    public class AssignCovenantExtraOptionsWizardObject : IWizardObject
    {
        public AssignCovenantExtraOptionsWizardObject(string keyId, string nextButtonText = null)
        {
            KeyId = keyId;
            NextButtonText = nextButtonText;
        }

        public IWizardSlide CreateNew()
        {
            return new AssignCovenantExtraOptionsWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(AssignCovenantExtraOptionsWizardSlide);
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public string NextButtonText { get; }

        /// <summary>The covenant copied to each customer.</summary>
        public CovenantsAgreement CA { get; set; }
    }
}
