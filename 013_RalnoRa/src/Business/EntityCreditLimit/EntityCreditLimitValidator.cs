/*
 * Checks a customer entity against its configured credit rules before a new amount is added to its
 * checking account. Depending on LimitCreditType, it tests an amount ceiling, overdue sales beyond
 * the allowed days, either of them, or both. Each failure is returned as an
 * EntityCreditLimitResponse, which is a yes/no question for admins and a hard error for others. A
 * separate, lower alert threshold produces a plain warning response.
 */
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business.EntityCreditLimit
{
	public class EntityCreditLimitValidator
	{
		private readonly CheckingAccountCustomerProvider _checkingAccountCustomerProvider;

		public EntityCreditLimitValidator(DbUniversal dbContext)
		{
			_checkingAccountCustomerProvider = new CheckingAccountCustomerProvider(dbContext);
		}

		public EntityCreditLimitResponse ValidateEntityCreditLimit(Entity entity, decimal newCheckingAccountValue)
		{
			var response = new EntityCreditLimitResponse();

			// Entities with no credit limit type always pass.
			if (entity.LimitCreditType == CreditLimitTypes.none)
			{
				return response;
			}

			List<DueDocument> overdueDocuments = _checkingAccountCustomerProvider.GetEntityOverdueSales(entity.KeyId, entity.LimitDays);

			// Arms return null when no limit was exceeded, and the trailing ?? turns that into the
			// successful response. With AmountOrDueDays the amount is checked first, so its
			// response wins. With AmountAndDueDays both must be exceeded, and the result is the
			// day-limit response carrying the overdue documents.
			return entity.LimitCreditType switch
			{
				CreditLimitTypes.Amount => CreditAmountLimitWasExceeded(entity, newCheckingAccountValue) ? GetAmountLimitExceededResponse() : null,
				CreditLimitTypes.DueDays => CreditDaysLimitWasExceeded(entity) ? GetDayLimitExceededResponse(overdueDocuments) : null,
				CreditLimitTypes.AmountOrDueDays => CreditAmountLimitWasExceeded(entity, newCheckingAccountValue) ?
						GetAmountLimitExceededResponse() : CreditDaysLimitWasExceeded(entity) ? GetDayLimitExceededResponse(overdueDocuments) : null,
				CreditLimitTypes.AmountAndDueDays => CreditAmountLimitWasExceeded(entity, newCheckingAccountValue) &&
													 CreditDaysLimitWasExceeded(entity) ? GetDayLimitExceededResponse(overdueDocuments) : null,
				_ => null,
			} ?? response;
		}

		public EntityCreditLimitResponse ValidateEntityCreditAlert(Entity entity, decimal newCheckingAccountValue)
		{
			EntityCreditLimitResponse response = new();

			return CreditAlertLimitWasExceeded(entity, newCheckingAccountValue) ? response.AppendError(Language.Translate(36691)) : response;
		}

		private bool CreditAmountLimitWasExceeded(Entity entity, decimal newCheckingAccountValue)
		{
			// The negated balance plus the new value must exceed the limit, and a limit of 0
			// disables the check. For example, balance -800, new value 300 and limit 1000 give
			// 1100 > 1000, so the limit is exceeded.
			return entity.LimitCredit > 0 && (-entity.Balance + newCheckingAccountValue) > entity.LimitCredit;
		}

		private bool CreditDaysLimitWasExceeded(Entity entity)
		{
			// Runs its own overdue-sales query instead of reusing the list from the caller.
			List<DueDocument> overdueDocuments = _checkingAccountCustomerProvider.GetEntityOverdueSales(entity.KeyId, entity.LimitDays);

			return overdueDocuments is { Count: > 0 };
		}

		private bool CreditAlertLimitWasExceeded(Entity entity, decimal newCheckingAccountValue)
		{
			// Same arithmetic as the amount limit, but against AlertCredit.
			return entity.AlertCredit > 0 && (-entity.Balance + newCheckingAccountValue) > entity.AlertCredit;
		}

		private EntityCreditLimitResponse GetAmountLimitExceededResponse()
		{
			// Admins also get the extra text from 40954 and a Question type, so they can choose to
			// proceed.
			return SystemSettings.CurrentUser.IsAdmin ?
					   new EntityCreditLimitResponse(ErrorLimitCreditResponseType.Question).AppendError(Language.Translate(36474) + Language.Translate(40954)) :
					   new EntityCreditLimitResponse(ErrorLimitCreditResponseType.Error).AppendError(Language.Translate(36474));
		}

		private EntityCreditLimitResponse GetDayLimitExceededResponse(List<DueDocument> overdueDocuments)
		{
			return SystemSettings.CurrentUser.IsAdmin ?
				new EntityCreditLimitResponse(ErrorLimitCreditResponseType.Question) { OverdueDocuments = overdueDocuments }.AppendError(Language.Translate(36474) + Language.Translate(40954)) :
				new EntityCreditLimitResponse(ErrorLimitCreditResponseType.Error) { OverdueDocuments = overdueDocuments }.AppendError(Language.Translate(36474));
		}
	}
}
