/*
 * Holds four integer settings for treasury transfers and for buy and sell documents. It implements
 * IConfig by writing itself to JSON and reading values back into the same instance. Id and
 * SecondaryId are fixed strings that identify this configuration.
 */
using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    public class XConfigTreasury : IConfig
    {
        #region Attributes

        private int _transferCategory;
        private int _transferHeading;
        private int _documentsSellHeading;
        private int _documentsBuyHeading;

        #endregion Attributes

        public XConfigTreasury()
        {
            // Sets the same zero that each int field already holds by default.
            _documentsBuyHeading = _documentsSellHeading = _transferCategory = _transferHeading = 0;
        }

        #region Properties

        public int TransferCategory
        {
            get { return _transferCategory; }
            set { _transferCategory = value; }
        }

        public int TransferHeading
        {
            get { return _transferHeading; }
            set { _transferHeading = value; }
        }

        public int DocumentsSellHeading
        {
            get { return _documentsSellHeading; }
            set { _documentsSellHeading = value; }
        }

        public int DocumentsBuyHeading
        {
            get { return _documentsBuyHeading; }
            set { _documentsBuyHeading = value; }
        }

        #endregion Properties

        #region IConfig

        public string Id
        {
            get { return "XConfigTreasury"; }
        }

        public string SecondaryId
        {
            get { return "GeneralConfig"; }
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Parses into a temporary object first, so a malformed string returns false and leaves
        /// this instance unchanged. A property missing from the JSON keeps the temporary's zero and
        /// so overwrites the current value with 0.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            XConfigTreasury tmp;
            try
            {
                tmp = JsonConvert.DeserializeObject<XConfigTreasury>(objectString);
            }
            catch (Exception)
            {
                return false;
            }

            // The JSON literal null gives a null result, which also returns false and changes
            // nothing.
            if (tmp != null)
            {
                DocumentsBuyHeading = tmp.DocumentsBuyHeading;
                DocumentsSellHeading = tmp.DocumentsSellHeading;
                TransferCategory = tmp.TransferCategory;
                TransferHeading = tmp.TransferHeading;
                return true;
            }
            return false;
        }

        #endregion IConfig
    }
}
