/*
 * Payment methods, from CASH through vouchers and wallets to OTHER, valued 0 to 11.
 */
namespace RalnoRa.Business.Brazil.OpenDelivery
{
	public enum OpenDeliveryPaymentMethodEnum
	{
		CASH,
		CREDIT,
		DEBIT,
		CREDIT_DEBIT,
		PIX,
		MEAL_VOUCHER,
		FOOD_VOUCHER,
		DIGITAL_WALLET,
		COUPON,
		REDEEM,
		PREPAID_REDEEM,
		OTHER
	}
}
