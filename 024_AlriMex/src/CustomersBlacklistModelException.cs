using System;

namespace AlriMex
{
	/// <summary>
	/// A ban or unban that could not be written.
	/// </summary>
	public class CustomerBlacklistOperationException : Exception
	{
		public CustomerBlacklistOperationException() : base("")
		{
		}

		public CustomerBlacklistOperationException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// The ban names no customer.
	/// </summary>
	public class InvalidCustomerKeyIdException : CustomerBlacklistOperationException
	{
		public InvalidCustomerKeyIdException() : base()
		{
		}
	}

	/// <summary>
	/// The customer already has a ban in force.
	/// </summary>
	public class CustomerAlreadyBannedException : CustomerBlacklistOperationException
	{
		public CustomerAlreadyBannedException(string message) : base(message)
		{
		}
	}
}
