/*
 * Holds a barcode type's id and description, filled by the two-argument constructor or the
 * properties; Clone returns a shallow copy with the same values.
 */
namespace RalnoRa.Entities
{
    public class ItemBarcodeTypeBE{
	 	private int _initialHashCode;
		private int _id;
		private string _description;
        public ItemBarcodeTypeBE(int Id,string Description)
        {
            _id = Id;
            _description = Description;
        }
        public ItemBarcodeTypeBE()
        {
            
        }
		#region Propriedades
		public int Id{
			get{return _id;}
			set{_id = value;}
		}
		public string Description{
			get{return _description;}
			set{_description = value;}
		}
		#endregion Propriedades
		#region Metodos
		public ItemBarcodeTypeBE Clone(){
    		return (ItemBarcodeTypeBE)this.MemberwiseClone();
		}
		#endregion Metodos
	}
}
