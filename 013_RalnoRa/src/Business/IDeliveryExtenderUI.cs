/*
 * Screen-side plug-in for a delivery channel, which MEF exports for each implementing class and
 * which is tied to an extender by id. For each order it supplies an animation icon, widgets and
 * the client's phone. Accept, discard and reject each come as a Can method, which returns a
 * message through its out parameter, and an On method that carries out the action.
 */
using System.ComponentModel.Composition;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
	[InheritedExport(typeof(IDeliveryExtenderUI))]
	public interface IDeliveryExtenderUI
	{
		string ExtenderId { get; }

		IDeliveryExtender Extender { get; }

		bool AllowDiscardOrders { get; }

		string AnimationIcon(IDeliveryOrder order);

		object GetWidget(IDeliveryOrder order);

		object GetInfoWidget(IDeliveryOrder order);

		bool CanBeLoaded();

		bool CanAcceptOrder(IDeliveryOrder order, out string message);

		bool OnAcceptOrder(IDeliveryOrder order, bool autoAccept);

		bool CanDiscardOrder(IDeliveryOrder order, out string message);

		bool OnDiscardOrder(IDeliveryOrder order);

		bool CanRejectOrder(IDeliveryOrder order, out string message);

		bool OnRejectOrder(IDeliveryOrder order, bool fromExternalDevice);

		string GetClientOrderPhone(IDeliveryOrder order);

		Reason GetReasonCancellation(DeliveryStatusBE dstatus);
	}
}
