namespace RalnoRa.PosDevices.Brazil.Tef
{
	/// <summary>
	/// ProcessCommand is generic but accepts only TefCommand and its subclasses.
	/// </summary>
	public interface ITefCommandProcessor
	{
		/// <summary>
		///     Processes a TEF command queued by the API.
		/// </summary>
		/// <typeparam name="T">The type of TEF command.</typeparam>
		/// <param name="tefCommand">The TEF command to be processed.</param>
		/// <returns>
		///     The response of the processed TEF command.
		/// </returns>
		TefCommandResponse ProcessCommand<T>(T tefCommand) where T : TefCommand;
	}

	/// <summary>
	///     Enumerates the possible TEF command status.
	/// </summary>
	public enum TefCommandStatus
	{
		/// <summary>
		/// Values are implicit from zero in declaration order, so add new statuses at the end.
		/// </summary>
		Processing,
		Processed,
		CanceledByOperator,
		ReturnToLastStep,
		Error,
		NotSupported
	}
}
