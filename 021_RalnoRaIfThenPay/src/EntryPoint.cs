/*
 * Registers the IfThenPay payment-reference service with the host, but only when the
 * MBReferenceService license module is active. GetEntryPoint repeats that check, calls Init to add
 * a new IfThenPay to the global service list, and returns itself, or null when the module is off.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Plugins;
using RalnoRa.Utils;

namespace RalnoRa.IfThenPay {
    public class EntryPoint : GCAddinEntryPoint, IEntryPoint, IXDEntryPoint {
        public EntryPoint() {
            // Keeps the add-in out of a menu group. The null icons, view model and command below
            // give it no view of its own.
            this.UseMenuGroup = false;
        }

        public void Init() {
            if (SolroMex.IsModuleActive(LicenseModules.MBReferenceService)) {
                GlobalVars.GlobalListMBReferenceService.Add(new IfThenPay());
            }
        }

        public GCAddinEntryPoint GetEntryPoint() {
            if (SolroMex.IsModuleActive(LicenseModules.MBReferenceService)) {
                this.Init();
                return this;
            }
            return null;
        }

        public override void RegisterViews(IViewManager manage) {
        }

        public override Uri Icon16 {
            get { return null; }
        }

        public override Uri Icon32 {
            get { return null; }
        }

        public override string Title {
            get { return "IfThenPay"; }
        }

        public override Type ViewModelType {
            get { return null; }
        }

        public override DelegateCommand<CommandParameter> ExecuteCommand {
            get { return null; }
            set { }
        }
    }
}
