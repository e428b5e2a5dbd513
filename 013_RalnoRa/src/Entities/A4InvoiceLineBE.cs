 
/*
 * Holds three related objects for one invoice line: an item, its extra fields and a document body.
 * All three fields stay null until their setters run, because the constructor assigns nothing.
 */
namespace RalnoRa.Entities
{
    public class A4InvoiceLineBE
    {
        private ItemBE item;
        private ItemsExtraFieldsBE itemExtraFields;
        private DocumentBodyBE body;

        public A4InvoiceLineBE()
        {
             
        }

        #region Propriedades
        public ItemBE Item
        {
            get
            {
                return item;
            }
            set
            {
                // A null Item is replaced with a new empty ItemBE, so after any assignment the
                // getter never returns null. ItemExtraFields below follows the same rule.
                if (value == null)
                    item = new ItemBE();
                else
                    item = value;
            }
        }

        public ItemsExtraFieldsBE ItemExtraFields
        {
            get
            {
                return itemExtraFields;
            }
            set
            {
                if (value == null)
                    itemExtraFields = new ItemsExtraFieldsBE();
                else
                    itemExtraFields = value;
            }
        }

        public DocumentBodyBE Body
        {
            get
            {
                return body;
            }
            set
            {
                // Unlike the other two setters, Body stores null as given.
                body = value;
            }
        }

        #endregion Propriedades
        public A4InvoiceLineBE Clone()
        {
            // MemberwiseClone is a shallow copy: the clone shares the same item, extra fields and
            // body objects, so changing one of them shows through both lines.
            return (A4InvoiceLineBE)this.MemberwiseClone();
        }
    }
}
