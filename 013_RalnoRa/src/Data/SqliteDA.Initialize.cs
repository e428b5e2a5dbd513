using RalnoRa.License;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        public void InitializeDatabase(ILogicUI logicUI)
        {
            InitializeDatabase(logicUI, false, SolroMex.XDProgram, (CountryCode)SolroMex.ClientCountryCode, SolroMex.ClientVat);
        }

        public void InitializeDatabase(ILogicUI logicUI, bool skipWindows, XDProg program, CountryCode countryCode, string clientVat)
        {
        }
    }
}
