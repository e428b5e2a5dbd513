/*
 * Declares customer-model exceptions; both pass an empty message to the base constructor.
 */
namespace AlriMex
{
	using System;

	public class CustomersModelException : Exception
	{
		public CustomersModelException()
			: base("")
		{
		}
	}

	public class LastCustomerIdNotFoundException : CustomersModelException
	{
		public LastCustomerIdNotFoundException()
		{
		}
	}
}
