using RalnoRa.Utils;

namespace XRest
{
	/// <summary>
	/// What an employee may do with the lines of the sale, checked against the operations of the
	/// POS's permission tree (Function.ValidatePermission).
	/// </summary>
	public static class UserActionManager
	{
		/// <summary>
		/// Selling an item is always allowed; adding one without a price, changing prices or
		/// quantities needs the right to change the registers, and a discount (given or taken off)
		/// the right to discount.
		/// </summary>
		public static bool ValidatePermissionForDiscountProducts(int employeeId, PermissionDiscountProducts action)
		{
			switch (action)
			{
				case PermissionDiscountProducts.RegisterProduct:
				case PermissionDiscountProducts.Select:
					return true;
				case PermissionDiscountProducts.Discount:
				case PermissionDiscountProducts.PlugUnplugDiscount:
					return Function.ValidatePermission(employeeId, Permission.Discount);
				default:
					return Function.ValidatePermission(employeeId, Permission.RegisterChange);
			}
		}
	}
}
