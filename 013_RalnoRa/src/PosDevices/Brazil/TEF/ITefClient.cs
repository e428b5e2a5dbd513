using System;
using RalnoRa.Entities;
using RalnoRa.Business.Brazil.Tef;
using RalnoRa.Entities.Brazil.Tef;
using RalnoRa.Entities.Brazil.TEF.TefGeneric;

namespace RalnoRa.PosDevices.Brazil.Tef
{
	/// <summary>
	/// Call InitClient first, then RefundPendingTransactions, as it is meant to run on
	/// initialization. A payment then runs InitTransaction, ResumeTransaction and finally
	/// EndTransaction, with confirm true to confirm or false to abort. ResumeTransaction also
	/// reports whether a receipt exists. Printing requests arrive through the
	/// PrintingRequestReceived event.
	/// </summary>
	public interface ITefClient
	{
		/// <summary>
		///     Initializes the TEF client.
		/// </summary>
		/// <returns>The response of the initialization command.</returns>
		TefFunctionResponse<Transaction> InitClient();

		/// <summary>
		///     Initializes the TEF transaction.
		/// </summary>
		/// <param name="transaction">The transaction to be initialized.</param>
		/// <returns>The response of the initialization command.</returns>
		TefFunctionResponse<Transaction> InitTransaction(Transaction transaction);

		/// <summary>
		///     Resumes the process of a given transaction.
		/// </summary>
		/// <param name="transaction">The transaction to be resumed.</param>
		/// <returns>The response of the resume command.</returns>
		TefFunctionResponse<(Transaction transaction, bool hasReceipt)> ResumeTransaction(Transaction transaction);

		/// <summary>
		///     Ends the TEF transaction.
		/// </summary>
		/// <param name="transaction">The transaction to be ended.</param>
		/// <param name="confirm">Whether to abort the transaction or confirm it.</param>
		/// <returns>The response of the end transaction command.</returns>
		TefFunctionResponse<Transaction> EndTransaction(Transaction transaction, bool confirm);

		/// <summary>
		/// Attempts to refund pending transactions. This should be called upon initialization.
		/// </summary>
		/// <returns>
		/// The response of the endtrans request.
		/// </returns>
		TefFunctionResponse<int> RefundPendingTransactions();

		/// <summary>
		/// Confirms (commits) an authorized transaction at the TEF server.
		/// </summary>
		TefFunctionResponse Confirm(TefTransactionDetail transaction);

		/// <summary>
		/// Undoes an authorized transaction at the TEF server.
		/// </summary>
		TefFunctionResponse Reverse(TefTransactionDetail transaction);

		#region Events

		/// <summary>
		///     Fired when the TEF API succesfully processes a request.
		/// </summary>
		event EventHandler<PrintingResponseEventArgs> PrintingRequestReceived;

		#endregion
	}
}
