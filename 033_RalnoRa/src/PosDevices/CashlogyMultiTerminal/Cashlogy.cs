using System;
using System.Security.Cryptography;
using ChargeWindow = RalnoRa.Views.RallaRa.ChargeWindow;
using System.Windows;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Threading;
using RalnoRa.RallaRa.Localization;
using RalnoRa.Utils;
using RalnoRa.Entities.CashMachineMultiTerminal;

namespace RalnoRa.PosDevices.CashlogyMultiTerminal
{
	/// <summary>
	/// Event args for charge started event.
	/// </summary>
	public class ChargeStartedEventArgs : EventArgs
	{
		public int AmountInCents { get; }
		public string UniqueId { get; }
		public string OperationId { get; }
		public string TillCode { get; }
		/// <summary>
		/// The source itself is passed, not just its token, so receivers can trigger cancellation
		/// of the operation.
		/// </summary>
		public CancellationTokenSource CancelOperationToken { get; }

		public ChargeStartedEventArgs(int amountInCents, string uniqueId, string operationId, string tillCode, CancellationTokenSource cancelOperationToken)
		{
			AmountInCents = amountInCents;
			OperationId = operationId;
			TillCode = tillCode;
			UniqueId = uniqueId;
			CancelOperationToken = cancelOperationToken;
		}
		/// <summary>
		/// MemberwiseClone is shallow: the clone shares the same CancellationTokenSource, so
		/// cancelling through either copy cancels both.
		/// </summary>
		public ChargeStartedEventArgs Clone()
		{
			return (ChargeStartedEventArgs)MemberwiseClone();
		}
	}

	/// <summary>
	/// Event args for charge progress event.
	/// </summary>
	public class ChargeProgressEventArgs : EventArgs
	{
		/// <summary>
		/// Amounts are integers; the charge-start arguments hold them in cents, for example 1250
		/// for 12.50.
		/// </summary>
		public int InsertedAmount { get; }

		public int RequestedAmount { get; }

		public ChargeProgressEventArgs(int insertedAmount, int requestedAmount)
		{
			InsertedAmount = insertedAmount;
			RequestedAmount = requestedAmount;
		}
	}

	/// <summary>
	/// Event args for charge completed event.
	/// </summary>
	public class ChargeCompletedEventArgs : EventArgs
	{
		public int InsertedAmount { get; }
		/// <summary>
		/// The change amount is reported separately from the inserted amount, for example 2000
		/// inserted for a 1250 charge leaves 750.
		/// </summary>
		public int ChangeAmount { get; }

		public ChargeCompletedEventArgs(int insertedAmount, int changeAmount)
		{
			InsertedAmount = insertedAmount;
			ChangeAmount = changeAmount;
		}
	}
}
