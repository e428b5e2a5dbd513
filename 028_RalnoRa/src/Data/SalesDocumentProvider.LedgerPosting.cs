/*
 * Turns a saved document into business-account ledger entries, and adds helpers for conversion
 * tracking, closing documents and storing the item attributes of document lines. When the document
 * has a cashier flow, GenerateLedger walks its payment details. It folds all cash payments into
 * one combined entry. It writes a separate entry for each cheque or transfer that has a bank
 * account, and for each other payment type whose account can be resolved. It then writes one
 * checking-account entry for the full gross total when the extra info names an account. The
 * treasury configuration is loaded at most once per call and shared by both stages. The other
 * methods each run one parameterised SQL command through _currentDb.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using RalnoRa.Entities;
using RalnoRa.Utils;

using System.Linq;

namespace RalnoRa.Data
{
	public partial class SalesDocumentProvider
	{

		/// <summary>
		/// Builds every ledger entry from the transaction's own fields, so the document, its
		/// currency, entity, payment details and header payment type must already be populated.
		/// Each entry is saved through the same ledger provider as soon as it is complete, except
		/// the cash total, which is saved only after the loop.
		/// </summary>
		private void GenerateLedger(ItemTransactionDocument transaction)
		{
			BusinessAccountLedgerProvider baLedgerProvider = new BusinessAccountLedgerProvider(_currentDb);
			ConfigProvider configProvider = new ConfigProvider(_currentDb);
			// Stays null until a stage needs it, so the checking-account stage below can reuse the
			// copy loaded here, or load it itself when the cashier stage was skipped.
			XConfigTreasury treasConfig = null;
			// A cashier flow of zero skips every payment-detail entry; only the checking-account
			// entry below can then be written.
			if (transaction.CashierFlow != 0)
			{
				//Escreve na conta da tesouraria
				treasConfig = new XConfigTreasury();
				configProvider.Get(treasConfig);
				// Flow 1 takes the sell heading; every other non-zero flow takes the buy heading.
				int accountHeading = (transaction.CashierFlow != 1) ? treasConfig.DocumentsBuyHeading : treasConfig.DocumentsSellHeading;

				BusinessAccountLedgerBE cashierAccLedger = null;
				foreach (var paymentDetail in transaction.PaymentDetails)
				{
					PaymentTypeBE paymentType = null;
					// Cash details never set paymentType, so after being folded into the total
					// they hit the null check below and skip the per-type entries.
					if (paymentDetail.PaymentMechanism == PaymentMechanism.NU.ToString())
					{
						//se for numerário, faz-se um movimento global por todos os pagamentos a numerário, apropriando-o à conta assumida para movimentar este tipo de pagamento
						if (cashierAccLedger == null)
						{
							// The first cash detail fixes every descriptive field of the total,
							// including its comments and payment type. Later cash details only add
							// to the amount and may change the account.
							cashierAccLedger = new BusinessAccountLedgerBE();
							cashierAccLedger.Amount = paymentDetail.Total;
							// Unlike the other entries, this balance type comes from the document
							// type's cashier flow rather than the transaction's, and is then
							// inverted.
							cashierAccLedger.BalanceType = ((BalanceTypes) transaction.TypeEntity.CashierFlow).GetInverse();
							cashierAccLedger.BusinessAccountId = paymentDetail.BusinessAccountId;
							cashierAccLedger.Comments = transaction.DocumentIdentifier + " - " + paymentDetail.Description;
							cashierAccLedger.Comments += (transaction.Observation != String.Empty) ? (" - " + transaction.Observation) : (String.Empty);
							cashierAccLedger.CreationDate = transaction.CreateDate;
							cashierAccLedger.DocumentGuid = transaction.Guid;
							cashierAccLedger.IsManual = false;
							cashierAccLedger.PaymentDate = transaction.CreateDate;
							cashierAccLedger.AccountHeadingId = accountHeading;
							cashierAccLedger.CurrencyId = transaction.Currency.Id;
							cashierAccLedger.CurrencyRate = transaction.Currency.EuroConvertionRate;
							cashierAccLedger.PaymentTypeId = paymentDetail.PaymentTypeId;
							cashierAccLedger.MovementType = CashierMovementType.sales;
							cashierAccLedger.DocumentNumber = transaction.Number;
							cashierAccLedger.DocumentSerieId = transaction.Series;
							cashierAccLedger.DocumentTypeId = transaction.Type;
							cashierAccLedger.EntityKeyId = transaction.EntityId;
							cashierAccLedger.EntityType = transaction.Entity.EntityType;
						}
						else
						{
							// A later detail with a non-zero account replaces the earlier account,
							// while a zero account keeps it. For example, cash details of 10 on
							// account 0 and 5 on account 7 give a total of 15 on account 7. The
							// total is saved after the loop only if its account is then non-zero.
							cashierAccLedger.Amount += paymentDetail.Total;
							if (paymentDetail.BusinessAccountId != 0)
								cashierAccLedger.BusinessAccountId = paymentDetail.BusinessAccountId;
						}
					}
					else
					{
						// Non-cash details look up their payment type by id in the global list. An
						// id not found there yields null, and the detail gets no entry.
						paymentType = RalnoRa.Utils.GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.Id == paymentDetail.PaymentTypeId);
					}

					if (paymentType == null)
						continue;

					// Cheques and transfers post to the bank detail's account with its deferred
					// date. Other types use the account fallback chain below, unless they send to
					// the checking account, in which case no entry is written here.
					if (paymentType.PaymentMechanism == PaymentMechanism.CH.ToString() || paymentType.PaymentMechanism == PaymentMechanism.TB.ToString())
					{
						//Escreve na conta a receber do cliente
						PaymentBankDetail pbd = paymentDetail.PaymentBankDetail;

						// With no bank detail, or a bank account id of zero or less, nothing is
						// posted for this payment.
						if (pbd != null && (pbd.BusinessAccountId > 0))
						{
							string comments = transaction.DocumentIdentifier + " - " + paymentDetail.Description;
							// Each bank field is appended only when non-empty, and each is
							// followed by a space, so the comment ends with a trailing space
							// whenever any of them is present.
							comments += (pbd.BankKeyId != String.Empty) ? (" - " + pbd.BankKeyId + " ") : (String.Empty);
							comments += (pbd.BankDescription != String.Empty) ? (pbd.BankDescription + " ") : (String.Empty);
							comments += (pbd.AccountNumber != String.Empty) ? (pbd.AccountNumber + " ") : (String.Empty);
							
							BusinessAccountLedgerBE customerLedger = new BusinessAccountLedgerBE();
							customerLedger.Amount = paymentDetail.Total;
							customerLedger.BalanceType = ((BalanceTypes) transaction.CashierFlow).GetInverse();
							customerLedger.BusinessAccountId = pbd.BusinessAccountId;
							customerLedger.Comments = comments;
							customerLedger.CreationDate = transaction.CreateDate;
							customerLedger.DocumentGuid = transaction.Guid;
							customerLedger.IsManual = false;
							customerLedger.PaymentDate = pbd.DeferredDate;
							customerLedger.AccountHeadingId = accountHeading;
							customerLedger.PaymentDetailGuid = paymentDetail.ChildGuid;
							customerLedger.DocumentIsDeposited = false;
							customerLedger.CurrencyId = transaction.Currency.Id;
							customerLedger.CurrencyRate = transaction.Currency.EuroConvertionRate;
							customerLedger.PaymentTypeId = paymentDetail.PaymentTypeId;
							customerLedger.MovementType = CashierMovementType.sales;
							customerLedger.DocumentNumber = transaction.Number;
							customerLedger.DocumentSerieId = transaction.Series;
							customerLedger.DocumentTypeId = transaction.Type;
							customerLedger.EntityKeyId = transaction.EntityId;
							customerLedger.EntityType = transaction.Entity.EntityType;
							// An entry whose deferred date is later than the document's creation
							// date is marked pending; the same or an earlier date leaves the
							// default.
							if (pbd.DeferredDate > customerLedger.CreationDate)
								customerLedger.IsPending = true;
							baLedgerProvider.Save(customerLedger, true);
						}
					}
					else if(!paymentType.SendToCheckingAccount)
					{
						// Accounts are tried in this order: the payment type's cashier account for
						// flow 1, or its business account for flow 2; then the payment detail's
						// account; then the terminal default. Zero means not set and moves on to
						// the next source, and if all are zero no entry is written.
						int paymentTypeAccount = 0;
						if(transaction.CashierFlow == 1)
						{
							paymentTypeAccount = paymentType.CashierAccountId;
						}
						else if(transaction.CashierFlow == 2)
						{
							paymentTypeAccount = paymentType.BusinessAccountId;
						}
						//if paymenttype associated account is not setted try to use the paymentdetail account
						if(paymentTypeAccount == 0)
						{
							paymentTypeAccount = paymentDetail.BusinessAccountId;
						}
						//if paymentdetail associated account is not setted try use the terminal defined associated account
						if(paymentTypeAccount == 0)
						{
							paymentTypeAccount = IniFile.TerminalConfiguration.DefaultAccountId;
						}
						//if account is setted use it
						if(paymentTypeAccount != 0)
						{
							// Unlike the cheque and transfer entries, this one takes the
							// document's due date as its payment date.
							BusinessAccountLedgerBE paymentTypeLedger = new BusinessAccountLedgerBE();
							paymentTypeLedger.Amount = paymentDetail.Total;
							paymentTypeLedger.BalanceType = ((BalanceTypes) transaction.CashierFlow).GetInverse();
							paymentTypeLedger.BusinessAccountId = paymentTypeAccount;
							paymentTypeLedger.Comments = transaction.DocumentIdentifier + " - " + paymentDetail.Description;
							paymentTypeLedger.Comments += (transaction.Observation != String.Empty) ? (" - " + transaction.Observation) : (String.Empty);
							paymentTypeLedger.CreationDate = transaction.CreateDate;
							paymentTypeLedger.DocumentGuid = transaction.Guid;
							paymentTypeLedger.IsManual = false;
							paymentTypeLedger.PaymentDate = transaction.DueDate;
							paymentTypeLedger.AccountHeadingId = accountHeading;
							paymentTypeLedger.CurrencyId = transaction.Currency.Id;
							paymentTypeLedger.CurrencyRate = transaction.Currency.EuroConvertionRate;
							paymentTypeLedger.PaymentTypeId = paymentDetail.PaymentTypeId;
							paymentTypeLedger.MovementType = CashierMovementType.sales;
							paymentTypeLedger.DocumentNumber = transaction.Number;
							paymentTypeLedger.DocumentSerieId = transaction.Series;
							paymentTypeLedger.DocumentTypeId = transaction.Type;
							paymentTypeLedger.EntityKeyId = transaction.EntityId;
							paymentTypeLedger.EntityType = transaction.Entity.EntityType;
							baLedgerProvider.Save(paymentTypeLedger, true);
						}
					}
				}

				//Grava o movimento total a Numerário.
				if (cashierAccLedger != null && cashierAccLedger.BusinessAccountId != 0)
					baLedgerProvider.Save(cashierAccLedger, true);
			}

			//Escreve na conta do cliente, na conta corrente
			if (transaction.ExtraInfo != null)
			{
				// The entity's entry goes to the checking account named in the extra info; a null
				// extra info or an account of zero writes nothing.
				int custLedgerAccount = transaction.ExtraInfo.BusinessAccountId;
				
				if (custLedgerAccount != 0)
				{
					if (treasConfig == null)
					{
						treasConfig = new XConfigTreasury();
						configProvider.Get(treasConfig);
					}

					// This heading follows the checking-account flow, so it can differ from the
					// one used for payment entries of the same document.
					int accountHeading = (transaction.CheckingAccountFlow != 1) ? treasConfig.DocumentsBuyHeading : treasConfig.DocumentsSellHeading;
					BusinessAccountLedgerBE custLedger = new BusinessAccountLedgerBE();
					// Posts the whole gross total, not the amounts paid, and takes the payment
					// type from the document header instead of from a detail.
					custLedger.Amount = transaction.GrossTotal;
					custLedger.BalanceType = ((BalanceTypes) transaction.CashierFlow).GetInverse();
					custLedger.BusinessAccountId = custLedgerAccount;
					custLedger.Comments = transaction.InvoiceType + " - " + transaction.DocumentIdentifier;
					custLedger.Comments += (transaction.Observation != String.Empty) ? (" - " + transaction.Observation) : (String.Empty);
					custLedger.CreationDate = transaction.CreateDate;
					custLedger.DocumentGuid = transaction.Guid;
					custLedger.IsManual = false;
					custLedger.PaymentDate = transaction.DueDate;
					custLedger.AccountHeadingId = accountHeading;
					custLedger.CurrencyId = transaction.Currency.Id;
					custLedger.CurrencyRate = transaction.Currency.EuroConvertionRate;
					custLedger.PaymentTypeId = transaction.PaymentType.Id;
					custLedger.MovementType = CashierMovementType.sales;
					custLedger.DocumentNumber = transaction.Number;
					custLedger.DocumentSerieId = transaction.Series;
					custLedger.DocumentTypeId = transaction.Type;
					custLedger.EntityKeyId = transaction.EntityId;
					custLedger.EntityType = transaction.Entity.EntityType;
					baLedgerProvider.Save(custLedger, true);
				}
			}
		}
		
		/// <summary>
		/// Retira o flag dos documentos de origem desta conversão, visto que estes já não estão totalmente convertidos
		/// </summary>

		/// <summary>
		/// Percorre as referências desta conversão e verifica se os documentos de origem continuam com linhas para conversão
		/// </summary>
		
		private bool HasPendingConversions(Guid documentGuid, DocumentRelationType relationType)
		{
			DbParameter[] parameters = new DbParameter[2];
			parameters[0] = _currentDb.CreateParameter("@p_relationType", (int)relationType);
			parameters[1] = _currentDb.CreateParameter("@p_originDocumentGuid", documentGuid);
			// The subquery sums, for each origin line, the quantities already referenced by
			// conversions of the given relation type. Lines with no references get null from the
			// left join, which counts as zero. For example, a line of 5 with references of 3 and 1
			// leaves 1 available and is returned; at 5 referenced it drops out. Lines of ItemType
			// 12 or 10 are ignored.
			string sql = @"SELECT 
                            db.guid,
                            db.quantity,
                            dr.Quantity AS refQuant,
                            (db.quantity - IF(ISNULL(dr.Quantity), 0, dr.Quantity)) AS available
                        FROM
                            documentsbodys AS db
                                LEFT JOIN
                            (SELECT 
                                OriginBodyGuid, SUM(Quantity) AS quantity
                            FROM
                                documentsreferences
                            WHERE
                                RelationType = @p_relationType
                                    AND OriginDocumentGuid = @p_originDocumentGuid
                            GROUP BY OriginBodyGuid) AS dr ON db.guid = dr.OriginBodyGuid
                        WHERE
                            db.DocumentGuid = @p_originDocumentGuid
                                AND db.ItemType <> 12
                                AND db.ItemType <> 10
                                AND db.quantity - IF(ISNULL(dr.Quantity), 0, dr.Quantity) > 0;";
			DataTable table = _currentDb.GetDataTable(sql, parameters);
			// True when at least one line still has quantity left; a null table counts as no
			// pending lines.
			return table != null && table.Rows.Count > 0;
		}


		/// <summary>
		/// Sets or clears the closed flag on the header with this id; an id matching no row changes
		/// nothing.
		/// </summary>
		public void SetDocumentClosedFlag(int DocumentId, bool flag)
		{
			DbParameter[] parameters = new DbParameter[2];
			parameters[0] = _currentDb.CreateParameter("@p_closed", flag);
			parameters[1] = _currentDb.CreateParameter("@p_id", DocumentId);
			string sql = @"UPDATE DocumentsHeaders SET Closed = @p_closed WHERE Id = @p_id;";
			_currentDb.ExecuteCommand(sql, parameters);
		}
		
		/// <summary>
		/// Same update, but the header is found by the combination of document type, series and
		/// number.
		/// </summary>
		public void SetDocumentClosedFlag(int TypeId, int SerieId, int Number, bool flag)
		{
			DbParameter[] parameters = new DbParameter[4];
			parameters[0] = _currentDb.CreateParameter("@p_closed", flag);
			parameters[1] = _currentDb.CreateParameter("@p_typeId", TypeId);
			parameters[2] = _currentDb.CreateParameter("@p_serieId", SerieId);
			parameters[3] = _currentDb.CreateParameter("@p_number", Number);
			string sql = "UPDATE DocumentsHeaders SET Closed = @p_closed WHERE DocumentTypeId = @p_typeId AND SerieId = @p_serieId AND Number = @p_number;";
			_currentDb.ExecuteCommand(sql, parameters);
		}

		

		#region Attributes

		/// <summary>
		/// Stores one mapping row per chosen attribute of a document line and returns the value the
		/// command reports. A line whose item has no attributes stores nothing and returns 0.
		/// </summary>
		private int InsertDetailAttributes(SalesDocumentDetail detail)
		{
			if (detail == null || detail.Item == null || detail.Item.AttributeInfo == null || !detail.Item.AttributeInfo.HasAttributes )
				return 0;
			// The line must carry exactly as many chosen attributes as the item defines; otherwise
			// the error is logged and thrown before any insert runs.
			if(detail.AttributesInfo == null || detail.AttributesInfo.Attributes == null || detail.AttributesInfo.Attributes.Count != detail.Item.AttributeInfo.Attributes.Count)
			{
				Exception ex = new Exception("Error validating detail attributes");
				Log.Write(ex);
				throw ex;
			}

			try
			{
				string sql = "";
				string baseSql = @" Insert into detailitemattributesmapping (DocumentGuid, DetailGuid, ItemKeyId, AttributeId, AttributeValueId, ValueOrder) values (";
				// Six parameters per attribute; for example, two attributes give 12 parameters and
				// two INSERT statements in one command string.
				DbParameter[] parameters = new DbParameter[detail.AttributesInfo.Attributes.Count*6];
				int param = 0;
				for (int i = 0; i < detail.AttributesInfo.Attributes.Count; i++)
				{
					// The index prefix keeps parameter names unique within the combined command,
					// for example @p_0AttributeId and @p_1AttributeId.
					sql += baseSql + string.Format("@p_{0}DocumentGuid, @p_{0}DetailGuid, @p_{0}ItemKeyId, @p_{0}AttributeId, @p_{0}AttributeValueId, @p_{0}ValueOrder); ", i);
					parameters[param++] = _currentDb.CreateParameter("@p_" + i + "DocumentGuid", detail.DocumentGuid);
					parameters[param++] = _currentDb.CreateParameter("@p_" + i + "DetailGuid", detail.Guid);
					parameters[param++] = _currentDb.CreateParameter("@p_" + i + "ItemKeyId", detail.ItemKeyId);
					parameters[param++] = _currentDb.CreateParameter("@p_" + i + "AttributeId", detail.AttributesInfo.Attributes[i].ItemAttributeId);
					parameters[param++] = _currentDb.CreateParameter("@p_" + i + "AttributeValueId", detail.AttributesInfo.Attributes[i].ItemAttributeValueId);
					// ValueOrder records the attribute's position in the list, starting at 0.
					parameters[param++] = _currentDb.CreateParameter("@p_" + i + "ValueOrder", i);
				}
				return _currentDb.ExecuteCommand(sql, parameters);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}




		#endregion

		#region Batches
		#endregion

		#region SerialNumbers
		#endregion
	}
}
