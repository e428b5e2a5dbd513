/*
 * Holds the process-wide cash machine selection. Load builds AllMachines, which begins with a
 * single DummyCashMachine, then sets Current to the driver whose type name matches the saved
 * SelectedDriver. HasConfiguredMachine tells callers whether Current is a real device they may
 * use. AllMachines is null until Load runs.
 */
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public static class CashMachine
    {
        /// <summary>
        /// Outside the XDPDOS program line Cashlogy may always start. Inside it, either the
        /// Cashlogy config flag or the driver's own AvailableOnBackOffice must be true, and a null
        /// config counts as false.
        /// </summary>
        private static bool CashlogyIsAllowedToStart =>
            SolroMex.XDProgramLine != ProgramLine.XDPDOS ||
            (GlobalVars.GlobalCashlogyConfig?.ActivateCashlogyOnBackOffice ?? false) ||
            Current is ICashMachineAvailableOn backOfficeAvailable && backOfficeAvailable.AvailableOnBackOffice;

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads as: any driver that is neither the dummy
        /// nor Cashlogy, or Cashlogy only when it is allowed to start.
        /// </summary>
        public static bool HasConfiguredMachine => Current != null &&
        (
            !(Current is DummyCashMachine) &&
            !(Current is Cashlogy) ||
            Current is Cashlogy && CashlogyIsAllowedToStart
        );

        public static ICashMachine Current { get; set; }
        public static List<ICashMachine> AllMachines { get; private set; }

        public static void Load(IEnumerable<System.Lazy<ICashMachine>> cashMachines)
        {
            // The dummy is added before either license check. The early returns therefore leave a
            // one-item list and do not touch Current.
            AllMachines = new List<ICashMachine> { new DummyCashMachine() };

            if (!SolroMex.IsModuleActive(License.LicenseModules.CashMachine))
                return;

            if (!FunctionValidation.ValidateFunctionActiveProtection())
                return;

            // Reading .Value creates each lazy driver here. Dummies coming from the injected set
            // are dropped, so only the one added above remains.
            AllMachines.AddRange(cashMachines
                                .Where(m => !(m.Value is DummyCashMachine))
                                .Select(x => x.Value)
                                .ToList());

            var cashConfig = new CashMachineConfig();
            var cfg = new ConfigProvider();

            var wasConfigured = cfg.Get(cashConfig);

            // The active flags are only consulted when no config was saved. CashDro is checked
            // last, so if both are active it wins and that choice is saved.
            if (!wasConfigured)
            {
                if (GlobalVars.GlobalCashlogyConfig.Active)
                {
                    cashConfig.SelectedDriver = nameof(Cashlogy);
                }

                if (GlobalVars.GlobalCashDroConfig.Active)
                {
                    cashConfig.SelectedDriver = nameof(CashDro);
                }
            }

            if (!wasConfigured)
                cfg.Save(cashConfig);

            // If no driver's type name matches SelectedDriver, Find returns null and
            // HasConfiguredMachine reports false.
            Current = AllMachines.Find(current =>  current.GetType().Name == cashConfig.SelectedDriver);
        }
    }
}
