/*
 * Creates FamiliesWizardSlide instances for a wizard, carrying a key id that is given directly or
 * taken from a bar item; a null bar item gives an empty key. GetSlideType reports the slide type
 * without creating a slide.
 */
using System;
using DevExpress.Data.Filtering;

namespace RalnoRa.GC.Views.Wizard
{
    public class FamiliesWizardObject : IWizardObject
    {
        #region Constructores...
        public FamiliesWizardObject(WizardBarItem barItem) : this(barItem != null ? barItem.KeyId : "") { 
            BarItem = barItem;
        }
        public FamiliesWizardObject(string keyId) { 
            KeyId = keyId;
        }
        #endregion

        #region Métodos Públicos...
        public IWizardSlide CreateNew()
        {
            return new FamiliesWizardSlide(KeyId);
        }
        public Type GetSlideType()
        {
            return typeof(FamiliesWizardSlide);
        }
        #endregion

        #region Helper Properties...
        public string KeyId { set; get; }
        public WizardBarItem BarItem { set; get; }
        #endregion
    }
}
