namespace RalnoRa.Entities
{
    /// <summary>
    /// Codes stored as numbers in configuration and document tables, grouped by what they code.
    /// </summary>
    public static class Enums
    {
        /// <summary>
        /// Kinds of an item's other barcodes (ItemBarcodeBE.BarcodeType); a mask barcode carries the
        /// item's attributes in the code (4, as BarcodeTypeEnum.Attributes).
        /// </summary>
        public enum ItemBarcodeTypes
        {
            Normal = 0,
            Alternative = 1,
            Box = 2,
            Pack = 3,
            Mask = 4
        }

        /// <summary>
        /// Checkout scale models, by the number stored in the terminal's scale setting (the same
        /// numbers WeightCheckoutScaleFactory builds the readers from).
        /// </summary>
        public enum Scale
        {
            Asep30 = 1,
            Ruby = 2,
            Prix31Light = 3,
            Prix31 = 4,
            DibaGr = 5,
            HoneyWell = 6,
            MedinesPti = 7,
            RubyDelta = 8,
            B0 = 9,
            Aviator7000 = 10,
            PC100 = 11,
            RubyDeltaVioloni = 12,
            DibaG310 = 13,
            UWEAM15K = 14,
            MedinesTypeZero = 15,
            DataValueCO1 = 16,
            DS700 = 17,
            Tissot = 18,
            PDII = 19,
            GramXFOC = 20,
            RubyLCD = 21,
            RubyBA50 = 22,
            Generic = 23,
            Ruby200s = 24,
            Filizola = 25,
            Minerva = 26,
            MinervaPortoBaudRate = 27,
            KingshipKSP30 = 28,
            CASErPLUS = 29,
            MaximaDisplay = 30,
            GramZFOC = 31,
            RubyRK100 = 32,
            TISA = 33,
            Continuous = 34,
            ToledoProtocol = 35,
            TISA2 = 36,
            ToledoProtocol2 = 37,
            GD20 = 38,
            BizerbaCS300 = 39,
            B0CheckoutContinuousMode = 40
        }

        /// <summary>
        /// Where a series' documents come from (the series' SourceBilling column).
        /// </summary>
        public enum DocumentSourceBilling
        {
            OwnProgram = 0,
            ExternalProgram = 1,
            ManualWhitelock = 2,
            ManualWhitelabel = 3,
            ExternalWsProgram = 4
        }

        /// <summary>
        /// The series' CashRegime column.
        /// </summary>
        public enum DocumentCashRegime
        {
            GeneralRegime = 0,
            CashRegime = 1
        }

        /// <summary>
        /// Country codes as the licence holds them (the telephone prefix).
        /// </summary>
        public enum CountryCode
        {
            PT = 351
        }

        /// <summary>
        /// The database providers, by the number DbUniversal.DbType holds.
        /// </summary>
        public static class DatabaseType
        {
            public const int MySql = 1;
            public const int SQLite = 2;
            public const int SqlAzure = 3;
            public const int PostgreSql = 4;
            public const int Odbc = 5;
        }
    }
}
