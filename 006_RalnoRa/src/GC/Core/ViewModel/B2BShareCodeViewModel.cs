using RalnoRa.Data;
using RalnoRa.Entities.B2B;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The B2B console's share code dialog: the code this company gives a business so that it can subscribe to its
    /// documents without waiting for an authorization (kept in the B2B settings).
    /// </summary>
    public class B2BShareCodeViewModel : BindableBase
    {
        public B2BShareCodeViewModel()
        {
            var config = new B2BConfig();
            new ConfigProvider().Get(config);
            ShareableAuthCode = config.ShareableAuthCode ?? string.Empty;
            Vat = config.Vat;
        }

        public string ShareableAuthCode { get; private set; }

        public string Vat { get; private set; }
    }
}
