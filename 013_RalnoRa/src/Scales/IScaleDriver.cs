using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Interfaces;


namespace RalnoRa.Scales
{
	/// <summary>
	/// Scale Driver Type
	/// </summary>
	public interface IScaleDriver
	{
		/// <summary>
		/// Description of the driver type
		/// </summary>
		string Description { get; }

		/// <summary>
		/// Indicates if we want to use the systems default execution queue
		/// </summary>
		bool UseExternalExecution { get; }

		/// <summary>
		/// Reads all tickets from hardware
		/// </summary>
		/// <param name="scaleGuid">The scale to use this function</param>
		/// <returns>List of tickets in the scale</returns>
		List<ScaleTicket> ReadAllTickets(Guid scaleGuid);

		/// <summary>
		/// Parses a given barcode to fit the ticket structures.
		/// BEWARE: this function shouldn't be in the driver directly
		/// it should have an option to be available to the Framework Level (=TPV)
		/// based on the configuration selected by the user.
		/// </summary>
		/// <param name="scaleGuid">The scale to use the function</param>
		/// <param name="barcode">barcode to parse</param>
		/// <returns>The ticket id with the parsed barcode, or error</returns>
		FunctionResponse<ScaleTicketId> ParseBarcode(Guid scaleGuid, string barcode);
		
		/// <summary>
		/// Shows the configuration dialog
		/// </summary>
		/// <param name="scaleGuid">The scale to use this function</param>
		/// <returns>True if the configuration was successfull</returns>
		FunctionResponse Config(Guid scaleGuid);

		/// <summary>
		/// A list of specific functions the scale driver presents
		/// </summary>
		List<IScaleFunction> ScaleFunctions { get; }

		/// <summary>
		/// Used by the driver to run its initialization code.
		/// Should be called only once while the driver is in use.
		/// Should be called before using other methods
		/// </summary>
		void InitDriver();
	}

	/// <summary>
	/// Enumerates the execution types for generic scale functions.
	/// </summary>
	public enum ExecutionType {
		/// <summary>
		/// The implicit values are Function 0, ReadTickets 1, ReadWeight 2 and Reset 3. Inserting a
		/// member shifts every later value, which matters wherever these are stored or compared as
		/// numbers.
		/// </summary>
		Function,
		ReadTickets,
		ReadWeight,
		Reset
	}
}
