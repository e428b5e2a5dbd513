/*
 * Reprints the last TEF receipt. It is loaded only for the client country code 55 and runs only
 * while some TEF configuration is active. ExecuteFunction waits on the gateway's asynchronous
 * reprint. It shows the response's own error when the reprint failed and otherwise passes the
 * response data to the coupon print manager.
 */
using Gtk;

using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using RalnoRa.Framework.ParallelWaiting;

using XRest.LR_Business.Tef;

using RalnoRa.Business.Brazil.Tef;
using RalnoRa.PosDevices.Brazil.Tef;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(46655)]
    public class ReprintLastTef : XDFunction
    {
        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            var tefGateway = new TefGateway();
            // Blocks here until the asynchronous reprint completes, then takes its result.
            var response = MessagePumpParallelWaiter.WaitFor(tefGateway.ReprintLastTefAsync());
            // A null response returns before this check and does not reach the print call below.
            if (response == null)
                return;
            if (response != null && !response.Success)
            {
                response.ShowErrorMessage();
                return;
            }


            // Passes null as the second argument, and PrintCouponsIfNeeded decides whether any
            // coupons are printed.
            TefCouponPrintManager.PrintCouponsIfNeeded(response.ResponseData, null);
        }

        public string GetFunctionName() => "REPRINT_LAST_TEF";

        /// <summary>
        /// The field is set at construction, so the same instance comes back each time.
        /// </summary>
        public FunctionProperties GetFunctionProperties() => _properties ?? new ReprintLastTefProperties();

        private readonly ReprintLastTefProperties _properties = new ReprintLastTefProperties();
    }

    public class ReprintLastTefProperties : FunctionProperties
    {
        public override bool CanBeLoaded()
        {
            return SolroMex.ClientCountryCode == 55; //BRASIL 
        }

        public override bool CanExecute()
        {
            // A refusal shows the fixed Portuguese message below.
            return TefUtils.AnyTefActive;
        }

        public override string UnableToExecuteMessage
        {
            get
            {
                return "Configuração de Tef inexistente, não é possível seguir com a reimpressão do último comprovante";
            }
        }
    }
}
