/*
 * Declares the contract for card stores and the exceptions they throw. The contract covers
 * present-session cards with an optional cache, past-session cards, activating a card for a
 * customer and finding a customer's card numbers.
 */
using System;
using RalnoRa.Entities;
using System.Collections.Generic;
using AlriMex;

namespace AlriMex
{
	public partial interface CardsModel
	{	
		List<SaleZoneAreaObjectBE> GetPresentSessionCards(bool cache);
		
		List<SaleZoneAreaObjectBE> GetPastSessionCards();

		void ActivateCard(int cardNumber, string customerKeyId, int cardSerieId);

		int[] GetCustomerCardNumber(string customerKeyId);
	}
}

namespace AlriMex
{
	public class CardsModelException : Exception
	{
		public CardsModelException () : base("")
		{}
	}

	public class CardsModelOperationException : CardsModelException
	{
		public CardsModelOperationException () : base()
		{}
	}
	
	/// <summary>
	/// Derives from CardsModelOperationException, so a handler for that type also catches this one.
	/// </summary>
	public class CustomerAlreadyRegisteredException : CardsModelOperationException
	{
		public CustomerAlreadyRegisteredException() : base()
		{}
	}
	
	public class NoCardNumberForCustomerException : CardsModelException
	{
		public NoCardNumberForCustomerException () : base()
		{}
	}

}
