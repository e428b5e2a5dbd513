/*
 * Concrete XDfreeBE record whose TableId is XDfree02, the same text that XDfreeBE.CreateNew
 * matches to build this class.
 */
using System.ComponentModel;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [ClassTranslation(-2, 31586)]
    public class XDfree02 : XDfreeBE
    {
        #region Properties 

        [System.ComponentModel.Browsable(false)]
        public override string TableId
        {
            get { return "XDfree02"; }
        }

        #endregion Properties 
    }
}
