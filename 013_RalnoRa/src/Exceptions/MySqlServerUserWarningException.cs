/*
 * An exception warning that the database is reached with the default account. Its Message picks a
 * localized text at read time from the language code in Utils.IniFile.Lang, so a language change
 * after construction changes what is later read.
 */
using System;
namespace RalnoRa.Exceptions
{

    public class MySqlServerUserWarningException : Exception
    {
        string PortugueseMessage = "Prezado Utilizador,\n\n\tA aplicação está configurada com o acesso padrão à Base de Dados, o que pode representar uma falha de segurança. A Fabrikam recomenda que altere esta configuração.\n\nPara mais informações contacte o seu Parceiro Distribuidor Fabrikam.";
        string BrazilianMessage = "Prezado Utilizador,\n\n\tA aplicação está configurada com o acesso padrão ao Banco de Dados, o que pode representar uma falha de segurança. A Fabrikam recomenda que altere esta configuração.\n\nPara mais informações contacte o seu Parceiro Distribuidor Fabrikam.";
        string SpanishMessage = "Estimado Usuario\nLa aplicación está configurada con el acceso predeterminado a la base de datos y puede representar una violación de la seguridad. Fabrikam recomienda que cambie esta configuración.\n\nPara obtener más información, póngase en contacto con su Distribuidor Fabrikam.";
        string UniversalMessage = "Dear User,\tThe application is using the default database account access configuration. For security reasons, Fabrikam recommends changing this configuration.\n\nFor more information, please contact your Fabrikam Partner.";

        private string GetMessage()
        {
            // Codes match exactly and case-sensitively: "AO" and "PT" share the Portuguese text,
            // while "pt", null or any other code falls to the English default.
            switch (Utils.IniFile.Lang)
            {
                case "AO":
                case "PT":
                    return PortugueseMessage;

                case "ES":
                    return SpanishMessage;

                case "BR":
                    return BrazilianMessage;

                default:
                    return UniversalMessage;

            }
        }
        /// <summary>
        /// Replaces the base message, so the getter calls GetMessage anew on each read and never
        /// shows text held by the base class.
        /// </summary>
        public override string Message
        {
            get
            {
                return GetMessage();
            }
        }

        public MySqlServerUserWarningException()
        {
        }
    }
}
