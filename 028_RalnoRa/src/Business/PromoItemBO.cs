/*
 * Wraps the promo-item data calls: each Db method passes a PromoItemBE, or its key values, to the
 * matching Db routine and returns that result unchanged. An instance can also carry one
 * PromoItemBE through the PromoItem property.
 */
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
	public class PromoItemBO
	{
		private PromoItemBE _promo;
		private static PromoItemBO _instance;

		public PromoItemBO ()
		{
		}

		public PromoItemBO(PromoItemBE promo)
		{
			_promo = promo;
		}

		/// <summary>
		/// Builds the shared object on the first call and returns it on every later call. Its
		/// PromoItem starts null.
		/// </summary>
		public static PromoItemBO GetInstance()
		{
			if (_instance == null)
				_instance = new PromoItemBO();

			return _instance;
		}

		public PromoItemBE PromoItem
		{
			get { return _promo; }
			set { _promo = value; }
		}

		public int DbInsert(PromoItemBE promo)
		{
			return Db.PromoItemInsert(promo);
		}

		public int DbUpdate(PromoItemBE promo)
		{
			return Db.PromoItemUpdate(promo);
		}

		public int DbDelete(PromoItemBE promo)
		{
			return Db.PromoItemDelete(promo);
		}

		public PromoItemBE DbSelect(int promoId, string itemId, int type)
		{
			return Db.PromoItemSelect(promoId, itemId, type);
		}

		public System.Collections.Generic.List<PromoItemBE> GetAllForPromo(int promoId)
		{
			return Db.PromoItemSelectAll(promoId);
		}
	}
}
