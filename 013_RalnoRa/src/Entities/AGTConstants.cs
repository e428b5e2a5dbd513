/*
 * Supplies the electronic-invoicing credentials, certificate number and QR lookup base address,
 * each chosen by GlobalVars.GlobalAGTSettings.IsBaseUrl: true gives the production value and false
 * the test one. The properties read the setting on every access, so a change to IsBaseUrl takes
 * effect on the next read.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public static class AgtConstants
    {
        private const string TestUsername = "<AGT_TEST_USERNAME>";
        private const string TestPassword = "<AGT_TEST_PASSWORD>";

        private const string ProdUsername = "<AGT_PRODUCTION_USERNAME>";
        private const string ProdPassword = "<AGT_PRODUCTION_PASSWORD>";


        private const string TestTaxRegistrationNumber = "<TEST_TAX_REGISTRATION_NUMBER>";
        private const string TestFeAoCertificateNumber = "FE/169/AGT/2025";

        private const string ProductionFeAoCertificateNumber = "FE/150/AGT/2026";

        private const string QrBaseTest = "https://quiosqueagt.hml.minfin.gov.ao/facturacao-eletronica/consultar-fe";
        private const string QrBaseProduction = "https://quiosqueagt.minfin.gov.ao/facturacao-eletronica/consultar-fe";

        // ✅ Propriedade apenas leitura que escolhe dinamicamente
        public static string Username => GlobalVars.GlobalAGTSettings.IsBaseUrl ? ProdUsername : TestUsername;
        public static string Password => GlobalVars.GlobalAGTSettings.IsBaseUrl ? ProdPassword : TestPassword;
        /// <summary>
        /// Unlike its neighbours, this ignores IsBaseUrl: it is the company VAT number trimmed, and
        /// null when SolroMex.ClientVat is null.
        /// </summary>
        public static string TaxRegistrationNumber => SolroMex.ClientVat?.Trim();
        public static string FeAoCertificateNumber => GlobalVars.GlobalAGTSettings.IsBaseUrl ? ProductionFeAoCertificateNumber: TestFeAoCertificateNumber;

        public static string UrlQRCodeBase => GlobalVars.GlobalAGTSettings.IsBaseUrl ? QrBaseProduction : QrBaseTest;
    }
}
