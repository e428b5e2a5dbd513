/*
 * Two private nested helpers each hold one delivery status record and test whether a given entity
 * or address matches that record's customer key id or customer address id.
 */
using Gtk;
using NLog;
using System;
using RalnoRa.Entities;
using RalnoRa.GC.Widgets;
using RalnoRa.PosDevices;

namespace XRest
{
	public partial class DeliveryUI : Dialog, IIcBoxListener, IDisposable
	{
		private sealed class DeliveryCustomerMatch
		{
			/// <summary>
			/// Must be set before either test is called; a null item makes both tests throw
			/// NullReferenceException.
			/// </summary>
			public DeliveryStatusBE item;

			internal bool IsCustomer(Entity entity)
			{
				return entity.KeyId == item.CustomerKeyId;
			}

			internal bool IsAddress(EntityAddress x)
			{
				return x.Id == item.CustomerAddressId;
			}
		}

		/// <summary>
		/// Compares the same fields in the same way as DeliveryCustomerMatch.
		/// </summary>
		private sealed class DeliveryCustomerMatchAlt
		{
			public DeliveryStatusBE item;

			internal bool IsCustomer(Entity x)
			{
				return x.KeyId == item.CustomerKeyId;
			}

			internal bool IsAddress(EntityAddress x)
			{
				return x.Id == item.CustomerAddressId;
			}
		}
	}
}
