using RalnoRa.Utils;
using System.Xml.Serialization;
using System.ComponentModel;

namespace RalnoRa.Entities
{
    [ClassTranslation(37326, 37323)]
    [UniqueKeyId(new string[] { "KeyId" }, null)]
    public partial class ItemEcoTax
    {
        int _id;
        string _keyId;
        string _description;
        decimal _tax;
        string _formula;
        int _groupId;
        int _taxId;

        public ItemEcoTax()
        {
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DisplayNameLocalized(31587, null)]
        [BrowsableFlags(BrowsableFlagTypes.EditInsertLists)]
        public string KeyId
        {
            get { return _keyId; }
            set { _keyId = value; }
        }
        
        [BrowsableFlags(BrowsableFlagTypes.EditInsertLists)]
        [DisplayNameLocalized(31629, null)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }


        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(31657, null)]
        public decimal Tax
        {
            get { return _tax; }
            set { _tax = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(37284, null)]
        public string Formula
        {
            get { return _formula; }
            set { _formula = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(31350, null)]
        [FamilyCellTemplate()]
        public int GroupId
        {
            get { return _groupId; }
            set { _groupId = value; }
        }


       [BrowsableFlags(BrowsableFlagTypes.InLists)]
       [DisplayNameLocalized(31343, null)]
       [TaxCellTemplate()]        
       public int TaxId
        {
            get { return _taxId; }
            set { _taxId = value; }
        }

        public ItemEcoTax Clone()
        {
            return (ItemEcoTax)this.MemberwiseClone();
        }
    }
}
