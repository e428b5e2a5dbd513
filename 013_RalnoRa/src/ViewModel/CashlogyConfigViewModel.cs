using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.PosDevices;
using RalnoRa.Utils;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The Cashlogy cash machine window of the back office (CashlogyConfigView): a copy of the
    /// terminal's stored CashlogyConfig is edited; Save stores it and makes it the program's
    /// (GlobalCashlogyConfig), as the POS's Cashlogy window does.
    /// </summary>
    public class CashlogyConfigViewModel : BindableBase
    {
        public CashlogyConfigViewModel()
        {
            new ConfigProvider().Get(Config);
        }

        public CashlogyConfig Config { get; } = new CashlogyConfig();

        public void RaiseProperties()
        {
            RaisePropertyChanged("Config");
        }

        public void Save()
        {
            new ConfigProvider().Save(Config);
            GlobalVars.GlobalCashlogyConfig = Config;
        }

        /// <summary>The machine's own back office, when the cash machine in use is a Cashlogy.</summary>
        public void OpenBackoffice()
        {
            (CashMachine.Current as Cashlogy)?.RequestBackOffice();
        }
    }
}
