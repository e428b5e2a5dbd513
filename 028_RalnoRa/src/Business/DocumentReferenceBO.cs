/*
 * Business-layer entry for document references: each method passes its argument straight to the
 * matching static Db call and returns that result unchanged. GetInstance lazily creates one shared
 * instance, but the public constructor still allows separate ones.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
	public class DocumentReferenceBO
	{
		private static DocumentReferenceBO _instance;
		public DocumentReferenceBO()
		{
		}

		public static DocumentReferenceBO GetInstance()
		{
			if (_instance == null)
			{
				_instance = new DocumentReferenceBO();
			}
			return _instance;
		}

		public int DbInsert(DocumentReferenceBE doc)
		{
			return Db.DocumentReferenceInsert(doc);
		}

		public int DbUpdate(DocumentReferenceBE doc)
		{
			return Db.DocumentReferenceUpdate(doc);
		}
		public int DbDelete(DocumentReferenceBE doc)
		{
			return Db.DocumentReferenceDelete(doc);
		}

		/// <summary>
		/// The lookup key is the origin document Guid plus the relation type.
		/// </summary>
		public List<DocumentReferenceBE> DbSelect(Guid originDocumentGuid, DocumentRelationType relationType)
		{
			return Db.DocumentReferenceSelect(originDocumentGuid, relationType);
		}
	}
}
