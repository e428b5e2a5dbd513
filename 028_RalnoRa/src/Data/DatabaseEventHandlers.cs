/*
 * Declares the delegate signature for connection-retries-exceeded notifications, taking only
 * EventArgs.
 */
using System;
namespace RalnoRa.Data
{
	public class DatabaseEventHandlers
	{
		public DatabaseEventHandlers()
		{
		}

		public delegate void ConnectionRetriesExceededHandler(EventArgs args);
	}
}
