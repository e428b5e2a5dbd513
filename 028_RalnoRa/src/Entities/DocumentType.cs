using System.Collections.Generic;
namespace RalnoRa.Entities
{
	public class DocumentType  
	{
		/// <summary>
		/// The kind (XConfigDocumentsTypesBE.DocumentType) of the document types of debit notes
		/// with items and of transport documents, whose stock the reference screen reads on the
		/// lines' tax point date. Both are sales document types: the debit note (ND) is a nature
		/// of the sales invoices, the transport documents (GT, GR, GA, GC, GD) are sales natures.
		/// </summary>
		public const EDocumentType DebitNoteWithItens = EDocumentType.Sales;
		public const EDocumentType Transport = EDocumentType.Documento_de_Transporte;

		private int _initialHashCode;
		private EDocumentType _id;
		private string _description;
		private List<DocumentNature> _documentNatures;
		
		public DocumentType ()
		{
			// The snapshot is the default object hash, which is identity-based unless a subclass
			// overrides GetHashCode; property changes do not alter it.
			this._initialHashCode = this.GetHashCode();
		}
		
		public EDocumentType Id
		{
			get{return this._id;}
			set{this._id = value;}
		}
		
		/// <summary>The key screens look the type up by (GlobalConsts).</summary>
		public string KeyId { get; set; }

		public List<DocumentNature> DocumentNatures
		{
			get{return this._documentNatures;}
			set{this._documentNatures = value;}
		}
		
		public string Description
		{
			get{return this._description;}
			set{this._description = value;}
		}
		
		public override string ToString ()
		{
			return this._description;
		}
		
		/// <summary>
		/// Shallow copy: the clone shares the same DocumentNatures list instance.
		/// </summary>
		public DocumentType Clone(){
			return (DocumentType)this.MemberwiseClone();
		}
		
		public bool HasChanges(){
			if(this._initialHashCode != this.GetHashCode())
				return true;
			else
				return false;			
		}

	}

}
