/*
 * Runs one TEF transaction through the client in a fixed order: initialize the client and the
 * transaction, resume it, print coupons, end it, then save it to the history. Each failing step
 * turns the transaction into Error with a message through ReturnWithError, and most failures
 * return early. A cancelled resume or a print failure still reaches EndTransaction, so the client
 * still closes the transaction. Printing goes to subscribers of PrintingRequestReceived, and the
 * calling thread polls _printingStatus until ConfirmPrintSuccess or ConfirmPrintFailure is called
 * from elsewhere.
 */
using System;
using System.IO;
using System.Text;
using RalnoRa.Data;
using RalnoRa.Entities.Brazil.TEF.TefGeneric;
using RalnoRa.PosDevices.Brazil.Tef;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil
{
	public class TefTransactionProcessor
	{
		private readonly ITefClient _tefClient;
		/// <summary>
		/// Shared by PrintCoupons, which waits on this field, and the Confirm methods, which
		/// another thread must call to end that wait.
		/// </summary>
		private PrintingFlags _printingStatus;

		public event EventHandler<ResponseEventArgs> PrintingRequestReceived;

		public TefTransactionProcessor(ITefClient tefClient)
		{
			_tefClient = tefClient;
			// Print requests raised by the client are passed on to this class's own subscribers.
			_tefClient.PrintingRequestReceived += OnPrintingRequestReceived;
		}

		public Transaction ProcessTransaction(Transaction transaction)
		{
			var result = InitTransaction(transaction);
			if (TransactionHasError(result))
			{
				return result;
			}

			// isCancelled decides whether an error here ends the flow or still goes on to
			// EndTransaction.
			var (resumeResult, isCancelled) = ResumeTransaction(result);
			if (TransactionHasError(resumeResult))
			{
				// A cancelled transaction keeps its Error status and is still ended with the
				// client below.
				if (!isCancelled)
				{
					return resumeResult;
				}
			}

			// Coupons print only after a successful resume, and a print failure still leads to
			// EndTransaction.
			if (!TransactionHasError(resumeResult))
			{
				resumeResult = PrintCoupons(resumeResult);
			}

			result = EndTransaction(resumeResult);
			if (TransactionHasError(result))
			{
				return result;
			}

			// Reprints are not saved to the TEF history again.
			if (result.Operation != Operation.ReprintLast)
			{
				var tefHistoryProvider = new TefHistoryProvider();
				tefHistoryProvider.Save(result, true);
			}
			return result;
		}

		public void ConfirmPrintFailure()
		{
			_printingStatus = PrintingFlags.Failed;
		}

		public void ConfirmPrintSuccess()
		{
			_printingStatus = PrintingFlags.Success;
		}

		/// <summary>
		/// Loads the saved failed transaction, marks it as Error and ends it with the client;
		/// exceptions are logged, not thrown.
		/// </summary>
		public void CloseFailedTransaction()
		{
			if (File.Exists(TefUtils.FailedTefTransactionPath))
			{
				try
				{
					var transaction = TefUtils.GetFailedTefTransaction();
					transaction.Status = TransactionStatus.Error;
					_tefClient.EndTransaction(transaction);
				}
				catch (Exception exception)
				{
					Log.Write(exception);
				}
			}
		}

		private Transaction InitTransaction(Transaction transaction)
		{
			var initClientResponse = _tefClient.InitClient();
			// Only "00" counts as success; any other code is reported with the client's message
			// for it.
			if (!initClientResponse.Equals("00"))
			{
				var errorMessageBuilder = new StringBuilder();
				errorMessageBuilder.AppendLine("Ocorreu um erro ao iniciar o cliente TEF");
				errorMessageBuilder.AppendLine($"Retorno {initClientResponse} : {_tefClient.GetMessageForReturnCode(initClientResponse)}");
				return ReturnWithError(transaction, errorMessageBuilder.ToString());
			}

			var result = _tefClient.InitTransaction(transaction);
			if (result.Status != TransactionStatus.Initialized)
			{
				var errorMessageBuilder = new StringBuilder();
				errorMessageBuilder.AppendLine("Ocorreu um erro ao iniciar a transação:");
				errorMessageBuilder.AppendLine(_tefClient.GetMessageForErrorCode(result.Response));
				return ReturnWithError(result, errorMessageBuilder.ToString());
			}

			return result;
		}

		private (Transaction Transaction, bool isCancelled) ResumeTransaction(Transaction transaction)
		{
			(Transaction Transaction, bool isCancelled) result = _tefClient.ResumeTransaction(transaction);
			if (result.Transaction.Status != TransactionStatus.Successful)
			{
				var errorMessageBuilder = new StringBuilder();
				errorMessageBuilder.AppendLine("Ocorreu um erro ao efetuar a transação:");
				errorMessageBuilder.AppendLine(_tefClient.GetMessageForErrorCode(result.Transaction.Response));
				// The error goes on the transaction that was passed in, not the one the client
				// returned, and the client's isCancelled value is kept.
				result.Transaction = ReturnWithError(transaction, errorMessageBuilder.ToString());
				return result;
			}

			// A successful result with neither a store coupon nor a client coupon becomes an
			// error.
			if (string.IsNullOrEmpty(result.Transaction.StoreCoupon) && string.IsNullOrEmpty(result.Transaction.ClientCoupon))
			{
				result.Transaction = ReturnWithError(result.Transaction, "Não foi possível obter o comprovante, a transação foi cancelada");
				return result;
			}

			return result;
		}

		private Transaction PrintCoupons(Transaction transaction)
		{
			_printingStatus = PrintingFlags.Printing;
			PrintingRequestReceived?.Invoke(this, new ResponseEventArgs() { Transaction = transaction });
			// Blocks the caller in 100 ms steps with no timeout, and any status other than
			// Printing or Checking ends the wait.
			while (_printingStatus == PrintingFlags.Printing || _printingStatus == PrintingFlags.Checking)
			{
				System.Threading.Thread.Sleep(100);
			}

			if (_printingStatus == PrintingFlags.Failed)
			{
				_printingStatus = PrintingFlags.NotPrinting;
				return ReturnWithError(transaction, "Ocorreu um erro ao imprimir o comprovante");
			}

			// Resets the flag after both success and failure.
			_printingStatus = PrintingFlags.NotPrinting;
			return transaction;
		}

		private Transaction EndTransaction(Transaction transaction)
		{
			var currentStatus = transaction.Status;
			var result = _tefClient.EndTransaction(transaction);
			// A transaction that was already Error on entry gets the client's result back with no
			// new message, so the earlier error is not replaced.
			if (result.Status != TransactionStatus.Successful && currentStatus != TransactionStatus.Error)
			{
				var errorMessageBuilder = new StringBuilder();
				errorMessageBuilder.AppendLine("Ocorreu um erro ao finalizar a transação:");
				errorMessageBuilder.AppendLine(_tefClient.GetMessageForErrorCode(result.Response));
				return ReturnWithError(result, errorMessageBuilder.ToString());
			}

			return result;
		}

		/// <summary>
		/// Changes the given instance and returns it, so the caller's reference also shows Error;
		/// the message is also logged.
		/// </summary>
		private Transaction ReturnWithError(Transaction transaction, string error)
		{
			transaction.Status = TransactionStatus.Error;
			transaction.Response = error;
			Log.Write(transaction.Response);
			return transaction;
		}

		private bool TransactionHasError(Transaction transaction)
		{
			return transaction.Status == TransactionStatus.Error;
		}

		/// <summary>
		/// The client's sender is passed through unchanged.
		/// </summary>
		private void OnPrintingRequestReceived(object sender, ResponseEventArgs e)
		{
			PrintingRequestReceived?.Invoke(sender, e);
		}
	}
}
