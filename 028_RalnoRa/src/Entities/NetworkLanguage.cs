/*
 * Holds the text of network messages: three bracketed marker tokens and the uppercase key names.
 * These are const, so every assembly that uses them embeds the text at build time. Changing a
 * value therefore leaves peers built with the old value using different text, and their messages
 * no longer match.
 */
namespace RalnoRa.Entities
{
    public static class NetworkLanguage
    {
        #region Language And Message Components
        /// <summary>
        /// The three markers are bracketed so they stand apart from the plain uppercase key names
        /// below.
        /// </summary>
        public const string NEW_MESSAGE_PARAMETER_KEY = "[NP]";
        public const string NEW_MESSAGE_PARAMETER_VALUE = "[EQ]";
        public const string NEW_MESSAGE_END_OF_MESSAGE = "[EOM]";

        public const string KEY_SERVER_IDENTIFIER = "SERVERIDENTIFIER";
        public const string KEY_SERVER_DISCONNECTED = "SERVERDISCONNECTED";
        public const string KEY_MESSAGE_TYPE = "MESSAGETYPE";
        public const string KEY_MESSAGE_ID = "MESSAGEID";
        public const string KEY_MESSAGE_OK = "MESSAGEOK";
        public const string KEY_MESSAGE_GENERIC_ERROR = "MESSAGEERROR";
        public const string KEY_MESSAGE_SERVER_NOT_AUTHORIZED = "NOTAUTHORIZED";

        public const string KEY_APPLICATION_VERSION = "APPVERSION";

        public const string KEY_ERROR_ID = "ERRORID";
        public const string KEY_ERROR_DESCRIPTION = "ERRORDESCRIPTION";
        public const string KEY_MORE_INFO = "MOREINFO";

        public const string KEY_LICENSE = "LICENSE";
        public const string KEY_TOKEN = "TOKEN";
        public const string KEY_USER_ID = "USERID";
        public const string KEY_SYNC_VERSION_IDENTIFIER = "SYNCVERSION";
        public const string KEY_SR = "SMARTRECON";
        #endregion
    }
}
