/*
 * Binds a sales document provider to one DbUniversal and builds serial number, serial number
 * detail and document body providers on that same connection. Both constructors fill the global
 * payment type list only when it is null or empty, so later instances reuse it.
 */
using RalnoRa.Data.Providers;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {
        private readonly DbUniversal _currentDb;
        private readonly ItemSerialNumberProvider _itemSerialNumberProvider;
        private readonly ItemSerialNumberDetailProvider _itemSerialNumberDetailProvider;
        private readonly DocumentBodyProvider _documentBodyProvider;
        



        /// <summary>
        /// Read anew on each access: country code 244 gives 1125000, 258 gives 300000, 238 gives
        /// 450000, and any other code gives 7500.
        /// </summary>
        public static decimal StartupLimit => SolroMex.ClientCountryCode == 244 ? 1125000M : SolroMex.ClientCountryCode == 258 ? 300000M : SolroMex.ClientCountryCode == 238 ? 450000M : 7500M;

        private readonly DocumentsBodysExtraInfoHelper _extraInfoHelper = new DocumentsBodysExtraInfoHelper();
        


        public DbUniversal CurrentDb { get { return _currentDb; } }

        public SalesDocumentProvider()
        {
            // The ini file must be loaded before configuring, and configuring must come before
            // connecting. Otherwise the existing global database is reused.
            if (Db.CurrentDatabase == null)
            {
                IniFile.Load();
                Db.Configure();
                Db.Connect();
            }

            _currentDb = Db.CurrentDatabase;

            if(GlobalVars.GlobalListPaymentType == null || GlobalVars.GlobalListPaymentType.Count == 0)
            {
                PaymentTypeProvider ptProvider = new PaymentTypeProvider(_currentDb);
                GlobalVars.GlobalListPaymentType = ptProvider.GetAll();                
            }
            _itemSerialNumberProvider = new ItemSerialNumberProvider(_currentDb);
            _itemSerialNumberDetailProvider = new ItemSerialNumberDetailProvider(_currentDb);
            _documentBodyProvider = new DocumentBodyProvider(_currentDb);
           

        }

        /// <summary>
        /// Uses the given context as is, without touching or connecting the global Db.
        /// </summary>
        public SalesDocumentProvider(DbUniversal context)
        {
            _currentDb = context;

            if (GlobalVars.GlobalListPaymentType == null || GlobalVars.GlobalListPaymentType.Count == 0)
            {
                PaymentTypeProvider ptProvider = new PaymentTypeProvider(_currentDb);
                GlobalVars.GlobalListPaymentType = ptProvider.GetAll();
            }
            _itemSerialNumberProvider = new ItemSerialNumberProvider(_currentDb);
            _itemSerialNumberDetailProvider = new ItemSerialNumberDetailProvider(_currentDb);
            _documentBodyProvider = new DocumentBodyProvider(_currentDb);


        }
    }
}
