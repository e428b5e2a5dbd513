using System;
using RalnoRa.Utils;
using System.Data.Common;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    public class XConfigTreasury : IConfig
    {
        private int _transferCategory;
        private int _transferHeading;
        private int _documentsSellHeading;
        private int _documentsBuyHeading;

        public XConfigTreasury()
        {
            _documentsBuyHeading = _documentsSellHeading = _transferCategory = _transferHeading = 0;
        }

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
            if (this != null)
                return JsonConvert.SerializeObject(this);
            else
                return "";
        }

        public bool Deserialize(string objectString)
        {
            XConfigTreasury xConfigBase;

            try
            {
                xConfigBase = JsonConvert.DeserializeObject<XConfigTreasury>(objectString);
            }
            catch(Exception)
            {
                return false;
            }

            if (xConfigBase != null)
            {
                DocumentsBuyHeading = xConfigBase.DocumentsBuyHeading;
                DocumentsSellHeading = xConfigBase.DocumentsSellHeading;
                TransferCategory = xConfigBase.TransferCategory;
                TransferHeading = xConfigBase.TransferHeading;
                return true;
            }
            else
                return false;

        }
    }
}
