/*
 * Contract for reading every series discount, which MainController loads into Series.
 */
using RalnoRa.Entities;
using System.Collections.Generic;
using AlriMex;

namespace AlriMex {

	public interface SeriesModel
	{
		List<SeriesDiscountBE> GetAllSeries();

	}
}
