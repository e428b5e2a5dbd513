/*
 * Connects a wizard bar item to the series-matching slide. CreateNew builds a new
 * UpdateAOSeriesMatchWizardSlide that carries the bar item's key, and GetSlideType reports that
 * slide type to callers.
 */
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.Wizard
{
    public class UpdateAOSeriesMatchWizardObject : IWizardObject
    {
        //========================================================================================//
        #region Construstors (1)
        public UpdateAOSeriesMatchWizardObject(WizardBarItem barItem)
        {
            BarItem = barItem;
        }
        #endregion
        //========================================================================================//
        #region Methods (3)

        public IWizardSlide CreateNew()
        {
            return new UpdateAOSeriesMatchWizardSlide(KeyId);
        }

        public System.Type GetSlideType()
        {
            return typeof(UpdateAOSeriesMatchWizardSlide);
        }

        /// <summary>
        /// Reads through BarItem, so a null BarItem throws here; the empty setter discards any
        /// value assigned.
        /// </summary>
        public string KeyId
        {
            get { return BarItem.KeyId; }
            set { }
        }

        public WizardBarItem BarItem { get; set; }

        #endregion
        //========================================================================================//
    }
}
