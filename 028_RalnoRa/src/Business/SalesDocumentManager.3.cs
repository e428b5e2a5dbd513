using System;
using System.Data;
using System.Linq;
using System.Resources;
using System.Collections.Generic;

using Npgsql;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
	public partial class SalesDocumentManager : DocumentManager, IDisposable
	{
		/// <summary>
		/// Builds one sales document from a recurring agreement. Returns false, creating nothing,
		/// when the agreement's customer is not in the global entity dictionary. The set is shared
		/// across calls so that a customer's unconverted documents of one type are folded into only
		/// one generated document.
		/// </summary>
		public bool GenerateDocument(CovenantsAgreement agreement, DateTime creationDate, DateTime shipmentDate, DateTime processDate, DateTime lastProcessDate, 
			HashSet<KeyValuePair<string, int>> processed_entityId_dcoTypeId)
		{
			if (!GlobalVars.GlobalDictionaryEntities.ContainsKey(agreement.EntityKeyId))
            {
                return false;
            }

			Entity entity = GlobalVars.GlobalDictionaryEntities[agreement.EntityKeyId];
            int serieId = agreement.DocumentSerie;
            if (serieId==0)
            {
                TerminalBE terminal = IniFile.TerminalConfiguration;

                // With no series on the agreement, the terminal's default series is used. Without
                // a terminal configuration, the first configured series is used.
                serieId = (terminal == null) ? GlobalVars.GlobalListXConfigDocumentsSeries[0].Id : terminal.DefaultSerieId;
            }
			this.Init(agreement.DocumentType, serieId);

            // common

            if (this.CurrentDocument.CreateDate < creationDate)
				this.CurrentDocument.CreateDate = creationDate;

			this.CurrentDocument.LoadPlaceDate = shipmentDate;
			
			DateTime postDate = shipmentDate.AddDays(1);

			// Unload is the day after shipment at 23:59. A shipment on 10 March at 14:00 gives 11
			// March at 23:59.
			this.CurrentDocument.UnloadPlaceDate = new DateTime(postDate.Year, postDate.Month, postDate.Day, 23, 59, 0);

			SetEntity(entity, false);


			var paymentMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x =>
			{
				if (x.Id == agreement.PaymentMode)
				{
					return true;
				}

				return false;
			});

			if (paymentMode != null)
			{
				SetPaymentMode(paymentMode);
			}

			if (agreement.IgnoreCustomerDiscount)
			{
				// Both the per-line customer discount and the header discount are cleared.
				_customerLineDiscount = 0;

				UpdateHeaderDiscountPercentage(0);
			}

			// This runs after the payment mode is set, so it checks the chosen payment type. A
			// direct debit is only added when that type does not already issue one.
			if (agreement.IssueDirectDebit && !CurrentDocument.PaymentType.IssueDirectDebit)
			{
				SetEntityDirectDebit(agreement.DebitDirectAccount);
			}

			// A salesman is only assigned when setting the customer left none. The logged-in
			// employee is used.
			if (this.CurrentDocument.SalesManId == 0)
			{
				SetSalesman(GlobalVars.GlobalListEmployee.FirstOrDefault(x =>
					{
						if (x.Id == GlobalVars.GlobalEmployeeNumber)
						{
							return true;
						}

						return false;
					}));
			}

			// An address id of 0 means the customer's default from SetEntity is kept. An id not
			// found in the customer's list is ignored.
			if (agreement.Address != 0)
			{
				EntityAddress address = entity.AddressList.FirstOrDefault(x =>
				{
					if (x.Id == agreement.Address)
					{
						return true;
					}

					return false;
				});

				if (address != null)
				{
					SetAddress(address.ToAddress());
				}
			}

			if (agreement.DescriptionInDocument)
            {
                DetailManager.Init(false, true);

                DetailManager.SetItemID("=");

                // The parsed text is written back into the agreement itself, so its placeholders
                // are gone after this call.
                agreement.Description = this.ParseFunctionsInDescription(agreement, creationDate, processDate, lastProcessDate);

                DetailManager.SetItemDescription(agreement.Description);

                DetailManager.Commit(false, true);
            }

			for (int j = 0; j < agreement.ItemList.Count; j++)
            {
				CovenantAgreementItem covenantAgreement = agreement.ItemList[j];

				DetailManager.Init(false, true);

				String outAttributesKey = covenantAgreement.AttributesKey;

				// FindItem may rewrite the attributes key through ref. The rewritten key is what
				// SetItem receives.
				ItemBE matchItem = DetailManager.FindItem(covenantAgreement.ItemKeyId, false, false, ref outAttributesKey);

				if (matchItem != null)
                {
					DetailManager.SetItem(matchItem, false, true, false, false, true, outAttributesKey, true);

                    DetailManager.SetQuantity(covenantAgreement.Quantity, true);

					DetailManager.SetItemDescription(covenantAgreement.Description);

					DetailManager.SetTotalDiscountPercentage(covenantAgreement.Discount, true, true);

					// Documents with tax-included prices take retail price lines; other documents
					// take net price lines. Indifferent keeps whatever price SetItem already put
					// on the line.
					if (this.CurrentDocument.HasTaxIncludedPrices)
					{
						switch (agreement.PriceType)
						{
							case CovenantAgreementPrices.Manual:
								DetailManager.SetPrice(covenantAgreement.TaxIncludedPrice);
								break;
							case CovenantAgreementPrices.Indifferent:
								break;
							case CovenantAgreementPrices.PLine1:
								DetailManager.SetPrice(DetailManager.CurrentDetail.Item.RetailPrice1);
								break;
							case CovenantAgreementPrices.PLine2:
								DetailManager.SetPrice(DetailManager.CurrentDetail.Item.RetailPrice2);
								break;
							case CovenantAgreementPrices.PLine3:
								DetailManager.SetPrice(DetailManager.CurrentDetail.Item.RetailPrice3);
								break;
							case CovenantAgreementPrices.PLine4:
								DetailManager.SetPrice(DetailManager.CurrentDetail.Item.RetailPrice4);
								break;
							case CovenantAgreementPrices.PLine5:
								DetailManager.SetPrice(DetailManager.CurrentDetail.Item.RetailPrice5);
								break;
							default:
								break;
						}
					}
					else
					{
						switch (agreement.PriceType)
						{
							case CovenantAgreementPrices.Manual:
								DetailManager.SetPrice(covenantAgreement.NetPrice);
								break;
							case CovenantAgreementPrices.Indifferent:
								break;
							case CovenantAgreementPrices.PLine1:
								DetailManager.SetPrice(DetailManager.CurrentDetail.Item.NetPrice1);
								break;
							case CovenantAgreementPrices.PLine2:
								DetailManager.SetPrice(DetailManager.CurrentDetail.Item.NetPrice2);
								break;
							case CovenantAgreementPrices.PLine3:
								DetailManager.SetPrice(DetailManager.CurrentDetail.Item.NetPrice3);
								break;
							case CovenantAgreementPrices.PLine4:
								DetailManager.SetPrice(DetailManager.CurrentDetail.Item.NetPrice4);
								break;
							case CovenantAgreementPrices.PLine5:
								DetailManager.SetPrice(DetailManager.CurrentDetail.Item.NetPrice5);
								break;
							default:
								break;
						}
					}
					
					DetailManager.Commit(false, true);
				}
				else
				{
					// An agreement line with item id "=" is a text line and is skipped silently.
					// Any other unknown item throws, which stops generation with the lines already
					// added still in place.
					if (covenantAgreement.ItemKeyId != "=")
					{
						throw new Exception(String.Format("O artigo '{0}' não existe na base de dados.", covenantAgreement.ItemKeyId));
					}
				}
            }

			if (agreement.DocumentTypeToConvert != 0)
			{
				bool needToCreate = true;

				// The first agreement for a given customer and document-type pair folds in that
				// customer's open documents. Later agreements with the same pair skip it. With a
				// null set, folding always happens.
				if (processed_entityId_dcoTypeId != null && processed_entityId_dcoTypeId.Count > 0)
				{
					if (processed_entityId_dcoTypeId.Contains(new KeyValuePair<string, int>(agreement.EntityKeyId, agreement.DocumentTypeToConvert)))
					{
						needToCreate = false;
					}
				}

				if (needToCreate)
				{
					if (processed_entityId_dcoTypeId != null)
					{
						processed_entityId_dcoTypeId.Add(new KeyValuePair<string, int>(agreement.EntityKeyId, agreement.DocumentTypeToConvert));
					}

					SalesDocumentProvider provider = new SalesDocumentProvider(_context);

					DocumentSelectionCriteria criteria = new DocumentSelectionCriteria
					{
						InitialEntity = agreement.EntityKeyId,
						FinalEntity = agreement.EntityKeyId,
						TypeId = agreement.DocumentTypeToConvert
					};

					List<DocumentHeaderBE> headers = provider.GetUnconvertedHeaders(criteria);

					if (headers != null && headers.Count > 0)
					{
						foreach (var header in headers)
						{
							DocumentIdentifier unconvertedDocId = new DocumentIdentifier(header);
							XConfigDocumentsTypesBE configDocType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == header.DocumentTypeId);

							SalesDocument unconvertedDocument = provider.GetUnconvertedDocument<SalesDocument>(header, criteria);
							// Lines whose item type is 12 are left out of the fold-in.
							List<SalesDocumentDetail> unconvertedDetails = unconvertedDocument.Details.Where(x => x.Item.ItemType != 12).ToList();

							DetailManager.Init(false, true);

							// An item id of "=" marks a text-only line. Here it acts as a heading
							// naming the source document.
							DetailManager.SetItemID("=");
							DetailManager.SetItemDescription(Localization.Language.Translate(33492) + unconvertedDocId);
							DetailManager.CurrentDetail.DocumentGuid = this.CurrentDocument.Guid;

							DetailManager.Commit(false, true);

							foreach (var unconvertedDetail in unconvertedDetails)
							{
								SalesDocumentDetail convertedDocDetail = unconvertedDetail.Clone(true);

								DocumentReferenceBE docReference = new DocumentReferenceBE
								{
									RelationType = DocumentRelationType.Conversion,

									OriginDocumentGuid = header.Guid,
									OriginBodyGuid = unconvertedDetail.Guid,

									OriginDocIdentifier = unconvertedDocId,
									Quantity = unconvertedDetail.Quantity,

									DestinationDocumentGuid = this.CurrentDocument.Guid,
									DestinationBodyGuid = convertedDocDetail.Guid
								};

								// Only stock-controlled items take the target type's stock flow.
								// Stock behaviour is always taken from the target type.
								if (convertedDocDetail.Item.StockControl)
								{
									convertedDocDetail.StockFlow = (StockFlow)CurrentDocument.TypeEntity.StockFlow;
								}
								convertedDocDetail.StockBehavior = (StockBehaviour)CurrentDocument.TypeEntity.StockBehaviour;

								convertedDocDetail.DocumentGuid = this.CurrentDocument.Guid;
								// The tax point date is reset to now when the source type has no
								// stock flow, or when its flow or behaviour differs from the
								// target type's.
								if (configDocType.StockFlow == 0 || CurrentDocument.TypeEntity.StockFlow != configDocType.StockFlow || CurrentDocument.TypeEntity.StockBehaviour != configDocType.StockBehaviour)
								{
									convertedDocDetail.TaxPointDate = DateTime.Now;
								}
								// Each copied line carries a Conversion reference back to its
								// origin line. The same reference is also registered on the
								// document.
								convertedDocDetail.DetailReferences = new List<DocumentReferenceBE>
								{
									docReference
								};

								this.CurrentDocument.Details.Add(convertedDocDetail);
								this.CurrentDocument.DocumentReferences.Add(docReference);
							}
						}
					}
				}
			}

            // Totals are computed once, after all lines, including the folded-in ones, are in
            // place.
            this.Calculate();

            return true;
        }

        /// <summary>
        /// Fills translated date placeholders in the agreement description. Simple tokens are
        /// replaced first, then tokens that take an offset. Null or empty descriptions are returned
        /// unchanged.
        /// </summary>
        private string ParseFunctionsInDescription(CovenantsAgreement agreement, DateTime creationDate, DateTime processDate, DateTime lastProcessDate)
        {
            int value;

            string description = agreement.Description;

            if (!string.IsNullOrEmpty(description))
            {
                bool loop = true;

                string[] words;

                string key;

                if (description.Contains(Localization.Language.Translate(31938)))
                {
                    description = description.Replace(Localization.Language.Translate(31938), System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(processDate.DayOfWeek));
                }
                if (description.Contains(Localization.Language.Translate(31939)))
                {
                    description = description.Replace(Localization.Language.Translate(31939), System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(processDate.Month));
                }
                if (description.Contains(Localization.Language.Translate(31940)))
                {
                    description = description.Replace(Localization.Language.Translate(31940), processDate.Year.ToString());
                }
                if (description.Contains(Localization.Language.Translate(31941)))
                {
                    description = description.Replace(Localization.Language.Translate(31941), processDate.ToString("d", System.Globalization.CultureInfo.CurrentCulture));
                }
                if (description.Contains(Localization.Language.Translate(31942)))
                {
                    description = description.Replace(Localization.Language.Translate(31942), System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(creationDate.DayOfWeek));
                }
                if (description.Contains(Localization.Language.Translate(31943)))
                {
                    description = description.Replace(Localization.Language.Translate(31943), System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(creationDate.Month));
                }
                if (description.Contains(Localization.Language.Translate(31944)))
                {
                    description = description.Replace(Localization.Language.Translate(31944), creationDate.Year.ToString());
                }
                if (description.Contains(Localization.Language.Translate(31945)))
                {
                    description = description.Replace(Localization.Language.Translate(31945), creationDate.ToString("d", System.Globalization.CultureInfo.CurrentCulture));
                }
                if (description.Contains(Localization.Language.Translate(31946)))
                {
                    Type enumType = typeof(PeriodicityType);
                    object name = enumType.GetEnumName(agreement.PeriodicityType);

                    description = description.Replace(Localization.Language.Translate(31946), new EnumMapper(name, (new EnumTypeConverter(enumType)).GetDisplayName(name)).Description);
                }
                if (description.Contains(Localization.Language.Translate(31947)))
                {
                    description = description.Replace(Localization.Language.Translate(31947), agreement.NextDate.ToString("d", System.Globalization.CultureInfo.CurrentCulture));
                }
                if (description.Contains(Localization.Language.Translate(31948)))
                {
                    description = description.Replace(Localization.Language.Translate(31948), lastProcessDate.ToString("d", System.Globalization.CultureInfo.CurrentCulture));
                }

                // Mês seguinte

                key = Localization.Language.Translate(31949);
                // Placeholders that take an offset are matched by their translated token with
                // "??]" stripped, then read as the number up to the next ']'. With processDate in
                // March and "+11]", month = 3 + 11 = 14, which wraps to 14 - 12 = 2, February.
                key = key.Replace("??]", "");

                words = new[] { key };

                if (description.Contains(key))
                {
                    // Each pass rebuilds the full key with its number and replaces every copy of
                    // that exact key. Invalid numbers become "Error" so the token disappears and
                    // the loop can end once no key of this kind is left.
                    while (loop)
                    {
                        String[] valTemp = description.Split(words, StringSplitOptions.None);
                        String[] finalVal = valTemp[1].Split(new char[] { ']' });

                        if (Int32.TryParse(finalVal[0], out value))
                        {
                            // Only offsets from 1 to 12 are accepted, so one subtraction of 12 is
                            // enough to bring the month back into 1..12.
                            if (value > 0 && value <= 12)
                            {
                                key = key + finalVal[0] + "]";

                                Int32 month = processDate.Month + value;

                                if (month > 12)
                                {
                                    month = month - 12;
                                }

                                description = description.Replace(key, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month));
                            }
                            else
                            {
                                key = key + finalVal[0] + "]";
                                description = description.Replace(key, "Error");
                            }
                        }
                        else
                        {
                            key = key + finalVal[0] + "]";
                            description = description.Replace(key, "Error");
                        }

                        key = Localization.Language.Translate(31949);
                        key = key.Replace("??]", "");

                        words = new[] { key };

                        if (!description.Contains(key))
                        {
                            loop = false;
                        }
                    }

                    loop = true;
                }

                // Mês anterior

                key = Localization.Language.Translate(31950);
                key = key.Replace("??]", "");

                words = new[] { key };

                if (description.Contains(key))
                {
                    while (loop)
                    {
                        String[] valTemp = description.Split(words, StringSplitOptions.None);
                        String[] finalVal = valTemp[1].Split(new char[] { ']' });

                        if (Int32.TryParse(finalVal[0], out value))
                        {
                            // Zero is accepted here. With processDate in March, a 3 gives 0, which
                            // maps to 12 (December). A 5 gives -2, which becomes 12 - 2 = 10
                            // (October).
                            if (value >= 0 && value <= 12)
                            {
                                key = key + finalVal[0] + "]";

                                Int32 month = processDate.Month - value;

                                if (month < 0)
                                {
                                    month = 12 + month;
                                }

                                if (month == 0)
                                {
                                    month = 12;
                                }

                                description = description.Replace(key, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month));
                            }
                            else
                            {
                                key = key + finalVal[0] + "]";
                                description = description.Replace(key, "Error");
                            }
                        }
                        else
                        {
                            key = key + finalVal[0] + "]";
                            description = description.Replace(key, "Error");
                        }

                        key = Localization.Language.Translate(31950);
                        key = key.Replace("??]", "");

                        words = new[] { key };

                        if (!description.Contains(key))
                        {
                            loop = false;
                        }
                    }

                    loop = true;
                }

                // Ano seguinte

                key = Localization.Language.Translate(31951);
                key = key.Replace("??]", "");

                words = new[] { key };

                if (description.Contains(key))
                {
                    while (loop)
                    {
                        String[] valTemp = description.Split(words, StringSplitOptions.None);
                        String[] finalVal = valTemp[1].Split(new char[] { ']' });

                        // Year offsets have no range check. Any integer is added to
                        // processDate.Year; 2024 with "+1]" gives 2025.
                        if (Int32.TryParse(finalVal[0], out value))
                        {
                            key = key + finalVal[0] + "]";

                            Int32 month = processDate.Year + value;

                            description = description.Replace(key, month.ToString());
                        }
                        else
                        {
                            key = key + finalVal[0] + "]";
                            description = description.Replace(key, "Error");
                        }

                        key = Localization.Language.Translate(31951);
                        key = key.Replace("??]", "");

                        words = new[] { key };

                        if (!description.Contains(key))
                        {
                            loop = false;
                        }
                    }

                    loop = true;
                }

                // Ano anterior

                key = Localization.Language.Translate(31952);
                key = key.Replace("??]", "");

                words = new[] { key };

                if (description.Contains(key))
                {
                    while (loop)
                    {
                        String[] valTemp = description.Split(words, StringSplitOptions.None);
                        String[] finalVal = valTemp[1].Split(new char[] { ']' });

                        if (Int32.TryParse(finalVal[0], out value))
                        {
                            key = key + finalVal[0] + "]";

                            Int32 month = processDate.Year - value;

                            description = description.Replace(key, month.ToString());
                        }
                        else
                        {
                            key = key + finalVal[0] + "]";
                            description = description.Replace(key, "Error");
                        }

                        key = Localization.Language.Translate(31952);
                        key = key.Replace("??]", "");

                        words = new[] { key };

                        if (!description.Contains(key))
                        {
                            loop = false;
                        }
                    }

                    loop = true;
                }
            }

            return description;
        }

		/// <summary>
		/// Imports the lines of the given stock-count document. Repeated items, matched by
		/// GetUniqueKey(false), are handled according to _repeatedStockOption.
		/// </summary>
		public void ImportInventoryCountItems(int docType, int seriesId, int number)
		{
			SalesDocumentProvider provider = new SalesDocumentProvider(_context);

			List<DocumentBodyBE> bodies = provider.GetAllDocumentBodyOf(docType, seriesId, number, "DocumentsBodys");

			List<SalesDocumentDetail> newDetails = new List<SalesDocumentDetail>();

			newDetails.FillFromBodies(_document, bodies, true, _context);

			// A trailing line still in state None is dropped before the import.
			if (_document.Details.Count >= 1 && _document.Details[_document.Details.Count - 1].State == EState.None)
			{
				_document.Details.RemoveAt(_document.Details.Count - 1);
			}

			List<SalesDocumentDetail> detailsToSet = new List<SalesDocumentDetail>();
			Dictionary<string, SalesDocumentDetail> dictionary = BuildDetailsDictionary(detailsToSet);

			for (int j = 0; j < newDetails.Count; j++)
			{
				SalesDocumentDetail newDetail = newDetails[j];

				if (dictionary.ContainsKey(newDetail.GetUniqueKey(false)))
				{
					var opt = _repeatedStockOption;
					NotifyRepeatedItemStockEventArgs e =
						new NotifyRepeatedItemStockEventArgs { CurrentDetail = dictionary[newDetail.GetUniqueKey(false)], NewDetail = newDetails[j] };

					// With AskWhatToDo the event handler decides. Its SelectedOption is used, and
					// any value not handled below leaves the new line out.
					if (_repeatedStockOption == OptionRepeatItemStock.AskWhatToDo)
					{
						this.OnNotifyRepeatedItemStock(e);

						opt = e.SelectedOption;
					}

					if (opt == OptionRepeatItemStock.ReplaceOldItem)
					{
						// Replace drops the old line together with the references that point to
						// it.
						detailsToSet.Remove(e.CurrentDetail);
						_document.DocumentReferences.RemoveAll(x => x.DestinationBodyGuid == e.CurrentDetail.Guid);

						newDetail.StockFlow = (StockFlow)_document.TypeEntity.StockFlow;

						DocumentReferenceBE docReference = new DocumentReferenceBE
						{
							RelationType = DocumentRelationType.Conversion,

							OriginDocumentGuid = newDetail.DocumentGuid,
							OriginBodyGuid = newDetail.Guid,

							DestinationDocumentGuid = this._document.Guid,
							Quantity = newDetail.Quantity
						};
						// The origin Guid is captured in the reference first, then the line gets a
						// new Guid as a line of this document.
						newDetail.Guid = Guid.NewGuid();
						docReference.DestinationBodyGuid = newDetail.Guid;

						newDetail.DetailReferences.Add(docReference);
						this._document.DocumentReferences.Add(docReference);

						newDetail.DocumentGuid = this._document.Guid;
						newDetail.ItemKeyId = newDetail.Item.KeyId;

						_detailManager.Init(newDetail, false, true);
						_detailManager.UpdateDetailStock(newDetail);

						detailsToSet.Add(newDetail);
					}
					else if (opt == OptionRepeatItemStock.AddQuantityToNewItem)
					{
						detailsToSet.Remove(e.CurrentDetail);
						_document.DocumentReferences.RemoveAll(x => x.DestinationBodyGuid == e.CurrentDetail.Guid);

						newDetail.StockFlow = (StockFlow)_document.TypeEntity.StockFlow;

						DocumentReferenceBE docReference = new DocumentReferenceBE
						{
							RelationType = DocumentRelationType.Conversion,

							OriginDocumentGuid = newDetail.DocumentGuid,
							OriginBodyGuid = newDetail.Guid,

							DestinationDocumentGuid = this._document.Guid,
							Quantity = newDetail.Quantity
						};
						newDetail.Guid = Guid.NewGuid();
						docReference.DestinationBodyGuid = newDetail.Guid;

						newDetail.DetailReferences.Add(docReference);
						this._document.DocumentReferences.Add(docReference);

						// References of the old line are moved to the new one, and the quantities
						// are summed: an old 3 plus a new 5 gives 8.
						foreach (var reference in e.CurrentDetail.DetailReferences)
						{
							reference.DestinationBodyGuid = newDetail.Guid;
							newDetail.DetailReferences.Add(reference);

							_document.DocumentReferences.Add(reference);
						}

						newDetail.DocumentGuid = this._document.Guid;
						newDetail.ItemKeyId = newDetail.Item.KeyId;
						newDetail.Quantity += e.CurrentDetail.Quantity;

						_detailManager.Init(newDetail, false, true);
						_detailManager.UpdateDetailStock(newDetail);

						detailsToSet.Add(newDetail);
					}
					else if (opt == OptionRepeatItemStock.AddQuantityToOldItem)
					{
						// The old line keeps its Guid. The new line is not added, only referenced.
						e.CurrentDetail.Quantity += newDetail.Quantity;

						DocumentReferenceBE docReference = new DocumentReferenceBE
						{
							RelationType = DocumentRelationType.Conversion,

							OriginDocumentGuid = newDetail.DocumentGuid,
							OriginBodyGuid = newDetail.Guid,

							DestinationDocumentGuid = this._document.Guid,

							Quantity = newDetail.Quantity,
							DestinationBodyGuid = e.CurrentDetail.Guid
						};

						e.CurrentDetail.DetailReferences.Add(docReference);
						this._document.DocumentReferences.Add(docReference);

						_detailManager.Init(e.CurrentDetail, false, true);
						_detailManager.UpdateDetailStock(e.CurrentDetail);
					}
				}
				else
				{
					newDetail.StockFlow = (StockFlow)_document.TypeEntity.StockFlow;

					DocumentReferenceBE docReference = new DocumentReferenceBE
					{
						RelationType = DocumentRelationType.Conversion,

						OriginDocumentGuid = newDetail.DocumentGuid,
						OriginBodyGuid = newDetail.Guid,

						DestinationDocumentGuid = this._document.Guid,
						Quantity = newDetail.Quantity
					};
					newDetail.Guid = Guid.NewGuid();
					docReference.DestinationBodyGuid = newDetail.Guid;

					newDetail.DetailReferences.Add(docReference);
					this._document.DocumentReferences.Add(docReference);

					newDetail.DocumentGuid = this._document.Guid;
					newDetail.ItemKeyId = newDetail.Item.KeyId;

					_detailManager.Init(newDetail, false, true);
					_detailManager.UpdateDetailStock(newDetail);

					// The key is recorded so later lines for the same item count as repeats.
					dictionary.Add(newDetail.GetUniqueKey(false), newDetail);

					detailsToSet.Add(newDetail);
				}
			}

			// Details are replaced wholesale, so only lines gathered in detailsToSet remain.
			this._document.Details = new System.Collections.ObjectModel.ObservableCollection<SalesDocumentDetail>(detailsToSet);

			// Non-stock documents are repriced for the customer. Stock documents are only
			// recalculated.
			if (this.DocType != EDocumentType.Stock)
			{
				this.UpdateDetailsForCustomer(true);
			}
			else
			{
				this.Calculate();
			}
		}
	}
}
