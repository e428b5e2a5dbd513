/*
 * Holds start and end values for three item filters (item key, supplier and group) as plain
 * settable properties with no checks of their own.
 */
namespace RalnoRa.Entities
{
    public class ItemSelectionCriteria
    {
        #region Private member variables...
        /// <summary>
        /// The string bounds default to null and the group bounds to 0 until set, and nothing here
        /// stops a start value from being greater than its end value.
        /// </summary>
        private string _initialKeyId;
        private string _finalKeyId;
        private string _initialSupplierId;
        private string _finalSupplierId;
        private int _initialGroupId;
        private int _finalGroupId;
        #endregion

        #region Constructors
        public ItemSelectionCriteria()
        {
            
        }
        #endregion

        #region Public Properties...
        public string InitialKeyId
        {
            get { return _initialKeyId; }
            set { _initialKeyId = value; }
        }

        public string FinalKeyId
        {
            get { return _finalKeyId; }
            set { _finalKeyId = value; }
        }

        public string InitialSupplierId
        {
            get { return _initialSupplierId; }
            set { _initialSupplierId = value; }
        }

        public string FinalSupplierId
        {
            get { return _finalSupplierId; }
            set { _finalSupplierId = value; }
        }

        public int InitialGroupId
        {
            get { return _initialGroupId; }
            set { _initialGroupId = value; }
        }

        public int FinalGroupId
        {
            get { return _finalGroupId; }
            set { _finalGroupId = value; }
        }
        #endregion 
    }
}
