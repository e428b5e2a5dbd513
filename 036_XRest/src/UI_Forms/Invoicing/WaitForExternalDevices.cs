/*
 * Reports whether the invoicing engine is idle, waiting under a progress dialog for up to about
 * five seconds (10 polls of 500 ms) and warning the user when it is still running.
 */
using System.Threading;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using XRest.LR_Business.InvoiceGeneration;
using XRest.Util;

namespace XRest.UI_Forms.Invoicing
{
    public static class WaitForExternalDevices
    {
        public static bool IsInvoicingEngineFree()
        {
            if (XRestInvoicingEngine.IsRunning == false)
            {
                return true;
            }

            XDActionExtensions.RunAsTaskWithDialog(() =>
            {
                //Tenta em intervalos de 500 millisegundos
                for (var i = 0; XRestInvoicingEngine.IsRunning && i < 10; i++)
                {
                    Thread.Sleep(500);
                }
            }, Language.Translate(45752));

            // Still busy after the wait: the user is told and the caller gets false.
            if (XRestInvoicingEngine.IsRunning)
            {
                MessageDispatcher.Show(Language.Translate(45753), Constant.ApplicationName);

                return false;
            }

            return true;
        }
    }
}
