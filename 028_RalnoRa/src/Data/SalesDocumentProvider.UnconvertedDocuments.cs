using System;
using System.Data;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	public partial class SalesDocumentProvider
	{
		/// <summary>
		/// Maps one header row to a DocumentHeaderBE. Every column read here must exist in the
		/// row's table, because DataRow.IsNull throws for an unknown column name. A NULL column
		/// leaves the property at its default, except HasTaxIncludedPrices, NumberCopies and
		/// TaxRegionId, which are set explicitly.
		/// </summary>


		#region INVENTORY COUNT

		/// <summary>
		/// Devolve todos os cabeçalhos de documentos em que o stockflowid do documento é igual a 4, ou seja são contagem de inventarios.
		/// </summary>
		/// <returns></returns>


		/// <summary>
		///     Devolve todas as contagens de inventário que estão abertas(não têm documento derivado)
		/// </summary>
		/// <returns></returns>
		#endregion


		/// <summary>
		/// Obtém a header do documento que ainda não tenham sido convertidos devolvendo os cabeçalhos num array
		/// </summary>
		/// <returns></returns>


		/// <summary>
		/// Obtém as linhas e cabeçalho do documento que ainda não tenham sido convertidos devolvendo um documento
		/// para cada documento existente.
		/// </summary>
		/// <param name="criteria"></param>
		/// <returns></returns>
		public List<T> GetUnconvertedDocuments<T>(DocumentSelectionCriteria criteria) where T : ItemTransactionDocument, new()
		{
            
            // Unlike the other readers, this method has no try/catch, so exceptions reach the
            // caller. Each document is built from its header alone, with no lines.
            List<DocumentHeaderBE> lstDocsHeader = GetUnconvertedDocumentHeaders(GetConditions(criteria));
			List<T> lstSalesDocuments = new List<T>();
			for (int i = 0; i < lstDocsHeader.Count; i++)
			{
				T oDoc = BuildFromOldEntities<T>(lstDocsHeader[i], null, false, false);
				lstSalesDocuments.Add(oDoc);
			}
			return lstSalesDocuments;
		}


		/// <summary>
		/// Obtém as linhas e cabeçalho do documento que ainda não tenham sido convertidos devolvendo um documento
		/// para cada documento existente.
		/// </summary>
		/// <param name="document"></param>
		/// <param name="header"></param>
		/// <param name="criteria"></param>
		/// <returns></returns>
		public T GetUnconvertedDocumentTMP<T>(T document, DocumentHeaderBE header, DocumentSelectionCriteria criteria) where T : ItemTransactionDocument, new()
		{
			
			try
			{
				// When the header has a nonzero Id, the criteria are narrowed to that header's
				// type, series and exact number, so that only its own lines are fetched. This
				// mutates the caller's criteria object. With Id 0, the criteria are used as given.
				if (header.Id != 0)
				{
					criteria.TypeId = header.DocumentTypeId;
					criteria.SeriesId = header.SerieId;
					criteria.InitialNumber = header.Number;
					criteria.FinalNumber = header.Number;
				}
				List<DocumentBodyBE> lines = GetUnconvertedLines(GetConditions(criteria));
                // The incoming document argument is replaced here, so its prior contents are not
                // kept.
                document = BuildFromOldEntities<T>(header, lines, true, false);
				//Obter as referências do documento
				List<DocumentsRelationsBE> documentRelations = new DocumentsRelationsProvider(_currentDb).GetAllForDocument(header.Number, header.SerieId, header.DocumentTypeId);
				// Only the first relation is used as the origin reference. When there are no
				// relations, OriginReference is left as built.
				if (documentRelations.Count > 0)
				{
					document.OriginReference.Type = documentRelations[0].RelatedDocumentTypeId;
					document.OriginReference.Series = documentRelations[0].RelatedSerieId;
					document.OriginReference.Number = documentRelations[0].RelatedNumber;
				}
			}
			catch (Exception e)
			{
				Log.Write(e);
				// Returns null on any failure, including a null header or null criteria.
				return null;
			}
			return document;
		}

		/// <summary>
		/// Same steps as GetUnconvertedDocumentTMP, except the document is created here instead of
		/// being passed in. It returns null on any error.
		/// </summary>
        
	}
}
