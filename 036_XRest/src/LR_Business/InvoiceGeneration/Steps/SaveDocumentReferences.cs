/*
 * Links the invoice being generated to the documents it comes from, using state left in
 * GlobalVars. It takes one of three routes. If a global list of related documents exists, it saves
 * each line's global reference under that line's own origin document. Otherwise, if only the
 * global reference dictionary is filled, it saves every line's reference with no origin filter.
 * Otherwise, when the terminal configuration asks for it, it lets the user pick related documents
 * in a dialog and saves those relations directly. Setup must run before Execute because every
 * route reads the header and properties that Setup stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
	public class SaveDocumentReferences : IInvoiceStep
	{
		#region Fields
		private BoardInvoiceDetails _invoiceDetails;
		private XRestInvoiceProperties _properties;
		#endregion
		public string Identifier
		{
			get
			{
				return "SaveDocumentReferences";
			}
		}

		public void Setup(IInvoicingEngine context)
		{
			_properties = context.GetProperties<XRestInvoiceProperties>();
			_invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
		}

		public FunctionResponse<InvoiceStepSummary> Execute()
		{
			var result = InvoicingEngineResponses.DefaultSuccess();
			var documentReferenceProvider = new DocumentReferenceProvider(_properties.DbContext);
			var salesDocumentProvider = new SalesDocumentProvider(_properties.DbContext);
			var documentRelationsProvider = new DocumentsRelationsProvider(_properties.DbContext);

			if (GlobalVars.GlobalListDocRelations != null && GlobalVars.GlobalListDocRelations.Count > 0)
			{
				foreach (var relationDoc in GlobalVars.GlobalListDocRelations)
				{
					// A relation header is built for each related document. In this route it is
					// only appended to the header's RelationDocumentsList, and only when at least
					// one line reference matches this document.
					var relationDocumentHeader = new DocumentsRelationsBE
					{
						DocumentTypeId = _invoiceDetails.InvoiceHeader.DocumentTypeId,
						SerieId = _invoiceDetails.InvoiceHeader.SerieId,
						Number = _invoiceDetails.InvoiceHeader.Number,
						RelatedDocumentTypeId = relationDoc.DocumentTypeId,
						RelatedSerieId = relationDoc.SerieId,
						RelatedNumber = relationDoc.Number,
						RelatedKeyId = string.IsNullOrEmpty(relationDoc.DocumentKeyId) ? "" : relationDoc.DocumentKeyId,
						RelatedCreationDate = relationDoc.CreationDate
					};

					var relatedDocumentReferences = new List<DocumentReferenceBE>();

					if (GlobalVars.GlobalDictionaryDocumentReferences != null &&
						GlobalVars.GlobalDictionaryDocumentReferences.Count > 0)
					{
						var validDocumentReferences = new List<DocumentReferenceBE>();
						foreach (var body in _invoiceDetails.InvoiceDetails)
						{
							// References are keyed by the line's Guid, so each invoice line
							// carries at most one reference.
							if (GlobalVars.GlobalDictionaryDocumentReferences.TryGetValue(body.Guid, out var documentReference))
							{
								// Only references whose origin is the current related document are
								// kept. For example, if line L1 came from document A and line L2
								// from document B, the pass for A saves only L1 and the pass for B
								// saves only L2.
								if (!documentReference.OriginDocumentGuid.Equals(relationDoc.Guid)) continue;
								documentReference.DestinationDocumentGuid = _invoiceDetails.InvoiceHeader.Guid;
								documentReferenceProvider.Save(documentReference, true);
								validDocumentReferences.Add(documentReference);
							}
						}
						if (validDocumentReferences.Count > 0)
						{
							relatedDocumentReferences.AddRange(validDocumentReferences);
							// The relation type of the first matched reference is passed for the
							// whole batch.
							salesDocumentProvider.UpdateConversionFlag(_invoiceDetails.InvoiceHeader.Guid, validDocumentReferences, validDocumentReferences[0].RelationType);
							_invoiceDetails.InvoiceHeader.RelationDocumentsList.Add(relationDocumentHeader);
						}
					}
					// This runs for every related document, even when no reference matched.
					// VoidReferencedRelatedVouchers does nothing unless the invoice type is "NC".
					VoidReferencedRelatedVouchers(relatedDocumentReferences);
				}
			}
			else if (GlobalVars.GlobalDictionaryDocumentReferences != null &&
				GlobalVars.GlobalDictionaryDocumentReferences.Count > 0)
			{
				var validDocumentReferences = new List<DocumentReferenceBE>();
				foreach (var body in _invoiceDetails.InvoiceDetails)
				{
					// Without a relation list, every line that has a reference is attached to this
					// invoice, whatever its origin.
					if (GlobalVars.GlobalDictionaryDocumentReferences.TryGetValue(body.Guid, out var documentReference))
					{
						documentReference.DestinationDocumentGuid = _invoiceDetails.InvoiceHeader.Guid;
						documentReferenceProvider.Save(documentReference, true);
						validDocumentReferences.Add(documentReference);
					}
				}
                if (validDocumentReferences.Count > 0)
                {
					VoidReferencedRelatedVouchers(validDocumentReferences);
					salesDocumentProvider.UpdateConversionFlag(_invoiceDetails.InvoiceHeader.Guid, validDocumentReferences, validDocumentReferences[0].RelationType);
				}
			}
			else if (IniFile.TerminalConfiguration.CheckDocumentReference)
			{
				// Contains matches substrings, so any InvoiceType holding one of these codes
				// qualifies.
				if (_properties.DocumentType.InvoiceType.Contains("FT") || _properties.DocumentType.InvoiceType.Contains("FS")
					|| _properties.DocumentType.InvoiceType.Contains("VD") || _properties.DocumentType.InvoiceType.Contains("FR")
					|| _properties.DocumentType.InvoiceType.Contains("GD"))
				{

					// The invoice creation date is passed as both arguments.
					var refereceDocumentsList = DocumentReferenceUI.LoadGlobalDocuments(_invoiceDetails.InvoiceHeader.CreationDate, _invoiceDetails.InvoiceHeader.CreationDate);

					// With nothing to choose from, the step succeeds and adds no relations.
					if (refereceDocumentsList == null || refereceDocumentsList.Count == 0)
						return result;

					// For sales from an external device, the dialog is only shown when the context
					// window is an ExchangeTableWT. Otherwise the step aborts by throwing a
					// translated message.
					if (_properties.FromExternalDevice && !(_properties.ContextWindow is ExchangeTableWT))
						throw new Exception(Language.Translate(44518));

					var documentReference = new DocumentReferenceUI(WidgetUtil.GetActiveWindow(), refereceDocumentsList);
                    // If the dialog is cancelled or nothing is selected, the step still succeeds
                    // and adds no relations.
                    if (documentReference.Run() != (int)Gtk.ResponseType.Accept || documentReference.ReferenceDocumentList.Count <= 0)
                    {
						return result;
					}

					foreach (var relationDoc in documentReference.ReferenceDocumentList)
					{
						var relationDocumentHeader = new DocumentsRelationsBE
						{
							DocumentTypeId = _invoiceDetails.InvoiceHeader.DocumentTypeId,
							SerieId = _invoiceDetails.InvoiceHeader.SerieId,
							Number = _invoiceDetails.InvoiceHeader.Number,
							RelatedDocumentTypeId = relationDoc.DocumentTypeId,
							RelatedSerieId = relationDoc.SerieId,
							RelatedNumber = relationDoc.Number,
							RelatedKeyId = relationDoc.KeyId,
							RelatedCreationDate = relationDoc.CreationDate
						};

						// Unlike the GlobalVars routes, each selected relation is saved at once
						// and then added to the header's list.
						documentRelationsProvider.Save(relationDocumentHeader, true);

						_invoiceDetails.InvoiceHeader.RelationDocumentsList.Add(relationDocumentHeader);
					}
				}
			}
			return result;
		}

		private void VoidReferencedRelatedVouchers(List<DocumentReferenceBE> references)
		{
			// This uses an exact match on "NC", not the substring test used above.
			if (_properties.DocumentType.InvoiceType != "NC") return;
			var provider = new VoucherProvider(_properties.DbContext);
			// Distinct passes each origin document once. Three credit-conversion lines from the
			// same origin yield one Guid.
			var documentOrigins = references.Where(x => x.RelationType == DocumentRelationType.Conversion_Nota_Credito)
				.Select(x => x.OriginDocumentGuid).Distinct().ToList();
			provider.SetVoidFromDocGuids(documentOrigins);
		}
	}
}
