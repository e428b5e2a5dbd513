using System.Collections.Generic;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;

namespace AlriMex
{
	/// <summary>
	/// The card series with their discounts, read by the POS's own provider from the database of
	/// the configuration (DatabaseToDbUniversalConverter).
	/// </summary>
	public class SeriesModelPOS : SeriesModel
	{
		public List<SeriesDiscountBE> GetAllSeries()
		{
			return new SeriesDiscountProvider(DatabaseToDbUniversalConverter.GetUniversalDb()).GetAll();
		}
	}
}
