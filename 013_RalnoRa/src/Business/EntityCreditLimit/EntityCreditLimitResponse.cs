/*
 * Holds the outcome of a credit-limit check, including the error type and any overdue documents,
 * and shows the matching dialog to the user. ShowMessageByCurrentResponseType picks one path: an
 * overdue-document listing, a yes/no question, or a plain error. The IgnoreError result converts
 * implicitly to bool, and true means the user chose to proceed anyway.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business.EntityCreditLimit
{
	public class EntityCreditLimitResponse : FunctionResponse
	{
		public EntityCreditLimitResponse(bool success) : base(success)
		{
		}


		public List<DueDocument> OverdueDocuments { get; set; }

		public ErrorLimitCreditResponseType? ErrorResponseType { get; set; }

		/// <summary>
		/// A new response starts as successful, with error messages allowed to be shown.
		/// </summary>
		public EntityCreditLimitResponse() : this(true)
		{
			CanShowErrorMessage = true;
		}

		public EntityCreditLimitResponse(ErrorLimitCreditResponseType limitCreditResponseType) : this()
		{
			ErrorResponseType = limitCreditResponseType;
			// Passing a type means failure, so Success is cleared after the chained constructor
			// has set it.
			Success = false;
		}

		public EntityCreditLimitResponse AppendError(string errorMessage, ErrorLimitCreditResponseType? responseType = null)
		{
			// A null type keeps the current one; returning this lets the call be chained onto a
			// constructor.
			ErrorResponseType = responseType ?? ErrorResponseType;
			base.AppendError(errorMessage);
			return this;
		}

		public IgnoreError ShowMessageByCurrentResponseType(bool supportsMessageList = false)
		{
			// Arms are tried top-down, so overdue documents take priority over the response type.
			// A null OverdueDocuments does not match the first arm and does not throw.
			return this switch
			{
				{ OverdueDocuments.Count: > 0 } => ShowOverdueDocumentsMessage(supportsMessageList),
				{ ErrorResponseType: ErrorLimitCreditResponseType.Question } => ShowQuestionMessage(),
				{ ErrorResponseType: ErrorLimitCreditResponseType.Error } or { Success: false } => ShowErrorMessage(),
				_ => IgnoreError.Ignore()
			};
		}


		private IgnoreError ShowQuestionMessage()
		{
			var response = MessageDispatcher.Show(GetErrorMessage(), Language.Translate(40955), Framework.MessageButton.YesNo, MessageImage.Question);

			return new IgnoreError(response == MessageResult.Yes);
		}

		private IgnoreError ShowErrorMessage()
		{
			ShowErrorMessage(false, false);
			return IgnoreError.NotIgnore();
		}

		private IgnoreError ShowOverdueDocumentsMessage(bool supportsMessageList)
		{
			// Successful responses or responses with an empty list show nothing and count as
			// ignorable.
			if (this is not { Success: false } || OverdueDocuments is not { Count: > 0 })
			{
				return IgnoreError.Ignore();
			}

			if (!supportsMessageList)
			{
				const int maxDisplayedDocs = 2;

				var overdueDocumentsMessageList = OverdueDocuments
					.Take(maxDisplayedDocs)
					.Select(o => new StringBuilder()
						  .Append($"{o.DocumentIdentifier} - {Language.Translate(31960)}")
						  .Append($" {o.DocumentDueValue.ToString(GlobalVars.CurrencyMaskFormat)};")
						  .Append($" {Language.Translate(32909)} {o.DocumentDueDate:d};")
						  .Append($" {Language.Translate(35160)}: {o.Delay} {Language.Translate(37908)}").ToString())
					.ToList();

				// With five overdue documents, two lines are listed and "+3..." is appended.
				if (OverdueDocuments.Count > maxDisplayedDocs)
				{
					var extendedMessageList = new List<string>(1 + overdueDocumentsMessageList.Count);
					extendedMessageList.AddRange(overdueDocumentsMessageList);
					extendedMessageList.Add($"+{OverdueDocuments.Count - maxDisplayedDocs}...");
					overdueDocumentsMessageList = extendedMessageList;
				}

				AppendError(new StringBuilder()
							.AppendLine()
							.AppendLine($"{Language.Translate(41119)}:")
							.AppendLine(string.Join(",\n", overdueDocumentsMessageList))
							.ToString());

				// Admin (Question) responses let the user answer yes to proceed; error responses
				// always return NotIgnore.
				return ErrorResponseType is ErrorLimitCreditResponseType.Question ?
						   ShowQuestionMessage() :
						   ShowErrorMessage();
			}

			var message = GetErrorMessage();

			if (ErrorResponseType is ErrorLimitCreditResponseType.Question)
			{
				var response = MessageDispatcher.ShowMessageList(message, Language.Translate(36743), OverdueDocuments, Framework.MessageButton.YesNo, ViewMessageImage.Question);
				return new IgnoreError(response == MessageResult.Yes);
			}
			else
			{
				MessageDispatcher.ShowMessageList(message, Language.Translate(36743), OverdueDocuments);
				return IgnoreError.NotIgnore();
			}
		}


		public readonly struct IgnoreError
		{
			public IgnoreError(bool ignore)
			{
				ShouldIgnoreError = ignore;
			}

			public bool ShouldIgnoreError { get; }

			public static implicit operator bool(IgnoreError x)
			{
				return x.ShouldIgnoreError;
			}

			public static IgnoreError Ignore()
			{
				return new(true);
			}

			public static IgnoreError NotIgnore()
			{
				return new(false);
			}
		}
	}
}
