/*
 * Handles an incoming delivery order submission and builds a cancellation reason through a dialog.
 * The submission handler resolves the order's address, builds a DeliveryPrintBE from the status,
 * and calls ENVIA. Depending on AutoAccept and the caller's flag, it then runs SCONTA directly,
 * asks staff first, or skips it. Both ENVIA and SCONTA get one cloned database object and the same
 * print entity.
 */
using System;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static XRest.MessageDG;
using System.Linq;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;

namespace XRest
{
    public abstract class DeliveryExtenderUIBase
    {
        public void DeliveryExtenderOrderSubmissionRequest(OrderSubmissionRequesEventArgs e, bool printScontaInAutoAccept)
        {
            try
            {
                // Without a delivery status there is nothing to build a print entity from, so the
                // request is dropped without a message.
                if (e.DeliveryStatus == null)
                    return;

                EntityAddress address = null;
                // When IsDelivery is zero the address stays null, and FromDeliveryStatus receives
                // null.
                if (e.DeliveryStatus.IsDelivery != 0)
                {
                    // A negative address id means the order carries no stored customer address, so
                    // the helper's current address is used. An account missing for the key leaves
                    // the address out.
                    if (e.DeliveryStatus.CustomerAddressId >= 0)
                        address = GlobalVars.GlobalListEntity.FirstOrDefault(x => x.KeyId == e.DeliveryStatus.CustomerKeyId)?.AllAddressList.FirstOrDefault(x => x.Id == e.DeliveryStatus.CustomerAddressId);
                    else if (DeliveryHelper.Get().CurrentAddress != null)
                        address = DeliveryHelper.Get().CurrentAddress;
                }

                var deliveryPrint = DeliveryPrintBE.FromDeliveryStatus(e.DeliveryStatus, address);

                // The same dbTransact object is passed to ENVIA and to SCONTA, so both calls work
                // on the one object returned by Clone.
                var dbTransact = Db.CurrentDatabase.Clone();
                ItemsSelectionWT itemsSelectionWt = ItemsSelectionWT.GetInstance();
                itemsSelectionWt.ENVIA(dbTransact, e.TableNumber, e.UserId, false, true, IniFile.Terminal, deliveryPrint);

                // Case table: AutoAccept with the flag true runs SCONTA unasked, with false as its
                // seventh argument. Neither set asks yes/no and runs SCONTA with true only on Yes.
                // Either mixed combination skips SCONTA.
                if (e.AutoAccept && printScontaInAutoAccept)
                    itemsSelectionWt.SCONTA(dbTransact, e.TableNumber, e.UserId, true, IniFile.Terminal, deliveryPrint , false, null, null, false);
                else if (!e.AutoAccept && !printScontaInAutoAccept)
                    if (ShowQuestionYesNo(null, Language.Translate(20227), Language.Translate(20232)) == MessageDG.MessageResponse.Yes)
                        itemsSelectionWt.SCONTA(dbTransact, e.TableNumber, e.UserId, true, IniFile.Terminal, deliveryPrint, true , null, null, false);
            }
            catch (Exception ex)
            {
                // Any failure is shown to staff and logged instead of being raised to the caller.
                ShowExclamation(null, Language.Translate(63), ex.Message);
                Log.Write(ex);
            }
        }

        public virtual Reason GetReasonCancellation(DeliveryStatusBE dstatus)
        {
            var reason = new Reason();
            var reasonUi = new ReasonUI(Language.Translate(40683, dstatus.ExternalOrderDisplayId), WidgetUtil.GetActiveWindow());
            var response = (Gtk.ResponseType)reasonUi.Run();

            // -3 is Gtk.ResponseType.Accept. Any other response yields the translated default text
            // instead of what was typed.
            reason.Description = (int)response == -3 ? reasonUi.ReasonText : Language.Translate(42579);
            return reason;
        }
    }
}
