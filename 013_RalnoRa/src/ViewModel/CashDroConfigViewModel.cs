using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The CashDro cash machine window of the back office (CashDroConfigView): a copy of the stored
    /// CashDroConfig is edited; Save stores it and makes it the program's (GlobalCashDroConfig),
    /// as the POS's CashDro window does.
    /// </summary>
    public class CashDroConfigViewModel : BindableBase
    {
        public CashDroConfigViewModel()
        {
            new ConfigProvider().Get(Config);
        }

        public CashDroConfig Config { get; } = new CashDroConfig();

        public void RaiseProperties()
        {
            RaisePropertyChanged("Config");
        }

        public void Save()
        {
            new ConfigProvider().Save(Config);
            GlobalVars.GlobalCashDroConfig = Config;
        }
    }
}
