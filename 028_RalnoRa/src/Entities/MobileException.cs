/*
 * Exception carrying a numeric error code and an optional description, whose Message is looked up
 * from the code. CodeId holds the codes. Message maps some of them to fixed Portuguese texts or to
 * Language.Translate lookups, and returns null for the rest, such as SERVER_IS_BUSY or
 * NONEXISTENT_TABLE. Neither constructor passes a message to the base Exception, so the text shown
 * comes only from this override.
 */
using System;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities
{
    public partial class MobileException : Exception
    {
        public MobileException(int code, string description)
        {
            this._code = code;
            this._description = description;
        }

        /// <summary>
        /// Leaves Description null. Only the NON_CRITICAL message reads Description, and it adds no
        /// suffix when the value is null.
        /// </summary>
        public MobileException(int code)
        {
            this._code = code;
        }

        private int _code;
        private string _description;

        /// <summary>
        /// Concatenates "ERROR" with AUTHENTICATION_FAILED_NO_INTERNET, which is 602, giving
        /// "ERROR602".
        /// </summary>
        public static string TORVEVO_CONNECTION_UNAVAILABLE = "ERROR" + CodeId.AUTHENTICATION_FAILED_NO_INTERNET;

        public int Code
        {
            set { _code = value; }
            get { return _code; }
        }

        public string Description
        {
            set { _description = value; }
            get { return _description; }
        }

        public override String Message
        {

            get
            {
                // Codes with no case fall through to null, so callers must not assume a text
                // exists. Description is appended only for NON_CRITICAL, after a newline.
                switch (_code)
                {
                    case CodeId.NON_CRITICAL: return
                      "O pedido foi efetuado, mas com alguns avisos:\n" + (Description == null ? "" : Description);
                    case CodeId.CONNECTION_FAILED: return
                      "Não foi possível conectar com o servidor. Verifique se o endereço de IP está correto e o XD está aberto.";
                    case CodeId.AUTHENTICATION_FAILED: return
                      "Erro na autenticação. Verifique o seu nome de utilizador e senha.";
                    case CodeId.VERSION_CHECK_FAILED: return
                      "Esta versão do XD não é compatível com esta versão do XD Orders. Por favor atualize para a nova versão.";
                    case CodeId.ACTION_FAILED: return "Algumas ações não foram executadas com sucesso no servidor.";
                    case CodeId.ACTION_FAILED_NO_PERMISSION: return "O utilizador não tem permissão para executar tal ação.";
                    case CodeId.TABLE_IS_EMPTY: return "A mesa está vazia.";
                    case CodeId.TABLE_IS_IN_USE: return Language.Translate(14072);
                    case CodeId.TABLE_IS_INACTIVE: return "A mesa está vazia.";
                    case CodeId.LICENSE_NOT_ALLOWED: return Language.Translate(14124);
                    case CodeId.INTERNAL_ERROR: return
                      "Aconteceu um erro interno no servidor. Por favor contacte o suporte.";
                    case CodeId.SERVER_ERROR: return
                      "Aconteceu um erro desconhecido no tratamento desta ação pelo servidor. Se persistir, contacte o suporte.";
                }
                return null;
            }

        }



        /// <summary>
        /// Codes are plain int constants, so any int can be passed to the constructors. Message
        /// only recognises the ones listed in its switch.
        /// </summary>
        public static class CodeId
        {
            public const int NON_CRITICAL = 100;
            public const int SERVER_IS_BUSY = 200;
            public const int SERVER_IS_BUSY_TOO_LONG = 201;
            public const int CONNECTION_FAILED = 500;
            public const int AUTHENTICATION_FAILED = 600;
            public const int VERSION_CHECK_FAILED = 601;
            public const int AUTHENTICATION_FAILED_NO_INTERNET = 602;
            public const int NONEXISTENT_TABLE = 700;
            public const int ACTION_FAILED = 800;
            public const int ACTION_FAILED_NO_PERMISSION = 801;
            public const int ACTION_FAILED_INSUFFICIENT_BALANCE = 802;
            public const int ACTION_FAILED_LIMIT_EXCEEDED = 803;
            public const int ACTION_FAILED_NO_BALANCE = 804;
            public const int TABLE_IS_EMPTY = 810;
            public const int TABLE_IS_IN_USE = 811;
            public const int TABLE_IS_INACTIVE = 820;
            public const int LICENSE_NOT_ALLOWED = 900;
            public const int COULDNT_CHECK = 905;
            public const int INTERNAL_ERROR = 1000;
            public const int SERVER_ERROR = 1100;


        }

    }
}
