/*
 * Picks one street name out of a list of candidate addresses.
 */
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Business.AddressSearch
{
	public interface IStreetChooser
	{
		string ChooseStreet(List<EntityAddress> listEntityAddress);
	}
}
