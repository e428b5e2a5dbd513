namespace RalnoRa.Utils
{
    public static partial class Localization
    {
        /// <summary>The phrase of a text key, as Language.Translate(string) reads it: <c>"XD20052".Translate()</c>.</summary>
        public static string Translate(this string phraseKey, params string[] args)
        {
            return Language.Translate(phraseKey, args);
        }

        /// <summary>
        /// Phrase ids of the language file under names: XDnnnnn is phrase nnnnn, for
        /// Language.Translate.
        /// </summary>
        public static class Messages
        {
            public const int XD20052 = 20052;
            public const int XD20547 = 20547;
            public const int XD38769 = 38769;
            public const int XD46356 = 46356;
            public const int XD46378 = 46378;
            public const int XD46720 = 46720;
        }

        /// <summary>
        /// Phrase ids of the tiles of the delivery screen's menu selection, the same phrases its pizza
        /// and group selection show (see more, back, next, finish, select the products); the menu
        /// line caption has a phrase of its own.
        /// </summary>
        public enum Key
        {
            LBL_PRODUCTS_DELIVERY = 20074,
            DOWN = 20303,
            BACK = 20304,
            UP = 20305,
            MENU_LINE_TABLE = 20313,
            FINISH = 42539
        }

        /// <summary>
        /// Messages of the cash drawer (Drawer.Open). The phrase ids behind this enum and
        /// StringCodes are not known here, so their members take the values 0 up and translate to
        /// "n:TRANSLATE" until the language file holds them.
        /// </summary>
        public enum LocalizationIds
        {
            lidPrintNameInvalid,
            lidDrawerDriverNotSupported,
            lidNetwork,
            lidFileAccessFault,
            lidOperationNotSupported
        }

        /// <summary>
        /// Fixed texts of the printer layouts (the name of a new region of a .dok layout).
        /// </summary>
        public enum StringCodes
        {
            NewRegion
        }
    }
}
