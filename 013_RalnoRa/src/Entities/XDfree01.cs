/*
 * Concrete XDfreeBE record whose TableId is XDfree01, the same text that XDfreeBE.CreateNew
 * matches to build this class.
 */
using System.ComponentModel;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [ClassTranslation(-1, 31586)]
    public class XDfree01 : XDfreeBE
    {
        #region Properties 

        [System.ComponentModel.Browsable(false)]
        public override string TableId
        {
            get { return "XDfree01"; }
        }

        #endregion Properties 
    }
}
