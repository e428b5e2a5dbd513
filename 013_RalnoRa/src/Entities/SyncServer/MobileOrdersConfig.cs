/*
 * Builds the list of payment mechanisms offered to mobile orders: a fixed set of eight, plus TA
 * and PX when SolroMex.ClientCountryCode is Brazil. Each call returns a new list.
 */
using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa.Entities.SyncServer
{
    public static class MobileOrdersConfig
    {
        public static List<PaymentMechanism> GetSupportedPaymentMechanisms() 
        {
            var mechanisms = new List<PaymentMechanism>() { PaymentMechanism.NU, PaymentMechanism.CH, PaymentMechanism.CC, PaymentMechanism.MB, PaymentMechanism.CD, PaymentMechanism.MW, PaymentMechanism.TR, PaymentMechanism.OU };
            // Brazil
            if (SolroMex.ClientCountryCode == (int)CountryCode.Brasil) 
            {
                mechanisms.AddRange(new [] { PaymentMechanism.TA, PaymentMechanism.PX });
            }

            return mechanisms;
        }
    }
}
