namespace RalnoRa.Business.Brazil.OpenDelivery
{
	/// <summary>
	/// Who pays a share of an Open Delivery discount, as the order's sponsorship values name it
	/// (OpenDeliverySponsorshipValue.Name): the store (merchant), the platform (marketplace) or the
	/// chain. The POS's screens name the store's share STORE or Marketing and the platform's
	/// INTEGRATOR or Partner.
	/// </summary>
	public static class OpenDeliveryDiscountType
	{
		public const string MERCHANT = "MERCHANT";
		public const string MARKETPLACE = "MARKETPLACE";
		public const string CHAIN = "CHAIN";
		public const string STORE = MERCHANT;
		public const string Marketing = MERCHANT;
		public const string INTEGRATOR = MARKETPLACE;
		public const string Partner = MARKETPLACE;
	}
}
