/*
 * Wraps sales-promo data calls, passing each SalesPromoBE or id to a Db routine and returning its
 * result. It also narrows the promos valid on a date to those listing the current terminal. An
 * instance can carry one SalesPromoBE through the Promo property.
 */
using System;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
	public class SalesPromoBO
	{
		private SalesPromoBE _promo;
		private static SalesPromoBO _instance;

		public SalesPromoBO ()
		{
		}

		public SalesPromoBO(SalesPromoBE promo)
		{
			_promo = promo;
		}

		/// <summary>
		/// Builds the shared object on the first call and returns it afterwards. Its Promo starts
		/// null.
		/// </summary>
		public static SalesPromoBO GetInstance()
		{
			if (_instance == null)
				_instance = new SalesPromoBO();

			return _instance;
		}

		public SalesPromoBE Promo
		{
			get { return _promo; }
			set { _promo = value; }
		}

		public int DbInsert(SalesPromoBE promo)
		{
			return Db.PromoInsert(promo);
		}

		public int DbUpdate(SalesPromoBE promo)
		{
			return Db.PromoUpdate(promo);
		}

		public int DbDelete(SalesPromoBE promo)
		{
			return Db.PromoDelete(promo);
		}

		public SalesPromoBE DbSelect(int promo)
		{
			return Db.PromoSelect(promo);
		}

		public System.Collections.Generic.List<SalesPromoBE> GetAll()
		{
			return Db.PromoSelectAll();
		}

		public System.Collections.Generic.List<SalesPromoBE> GetAll(DateTime date, bool filterCurrentTerminal)
		{
			var l = Db.PromoSelectAll(date);

			// The filter runs only when it is asked for and the list has entries; a null or empty
			// list is returned as it came. IniFile.Terminal is compared as text against each
			// promo's TerminalList.
			if (filterCurrentTerminal && l != null && l.Count > 0)
				l = l.Where(x => x.TerminalList.Contains(IniFile.Terminal.ToString())).ToList();

			return l;
		}
	}
}
