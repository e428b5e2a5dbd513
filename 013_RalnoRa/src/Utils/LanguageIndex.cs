namespace RalnoRa.Utils
{
    /// <summary>
    /// Phrases of the POS functions (table functions, card search, cashier unlock, scale and card
    /// terminal functions) named by key. The phrase table holds numbered phrases only, so
    /// Language.Translate shows these as written, with {0} filled by its arguments; the function
    /// attributes take them as their description.
    /// </summary>
    public static class LanguageIndex
    {
        public const string MESSAGE_TITLE_WARNING = "Warning";
        public const string MESSAGE_TITLE_INFORMATION = "Information";
        public const string MESSAGE_SUCCESSFULLY = "Completed successfully";
        public const string YouCantDoThis = "You are not allowed to do this";
        public const string NO_USER_LOGGED_IN = "No user is logged in";

        public const string MESA = "Table";
        public const string TABLE = "Table";
        public const string MESA_N = "Table number";
        public const string TableN = "Table number";
        public const string MESA_PNL = "Table panel";
        public const string TablePNL = "Table panel";
        public const string MESAIMG = "Table image";
        public const string TableIMG = "Table image";
        public const string DISCO = "Night club card";
        public const string TableDisco = "Night club card";
        public const string CUSTOMER_SELECTION_FUNCTION_NOT_SET = "No customer selection function is set for this button";

        public const string SEARCH_BY_CARD = "Search by card";
        public const string SearchCardFunction = "Search by card";
        public const string ScanCardNotAvailable = "Card reading is not available on this terminal";

        public const string CASHIER_UNLOCK = "Unlock cashier";
        public const string UNLOCK_CASHIER = "Unlock cashier";
        public const string SELECT_CASHIER = "Cashier";
        public const string BLOCKED_CASHIER = "Blocked cashiers";
        public const string NO_BLOCKED_CASHIER = "There is no blocked cashier";

        public const string SCALE_RESET = "Reset scale tickets";
        public const string ScaleErroTitle = "Scale";
        public const string ScaleErroDriverTitle = "Scale driver";
        public const string ScaleErroNoDriver = "The scale {0} has no driver";
        public const string ScaleErroNotFound = "The scale {0} was not found";
        public const string ScaleErroNoSelected = "No scale is selected";
        public const string ScaleTicketsReset = "Reset the {0} open tickets of the scale?";

        public const string TpaNotConfigurated = "The card terminal is not configured";
        public const string TpaMachineFunctionNotSupportedTitle = "Function not supported";
        public const string TpaMachineFunction_X_NotSupported = "The card terminal {0} does not support this function";
        public const string TpaMachineMenu_X_NotSupported = "The card terminal {0} has no menu";
        public const string TpaMachineOpenDay_X_NotSupported = "The card terminal {0} does not open the accounting period";
        public const string TpaFunctionMenuDescription = "Card terminal menu";
        public const string TpaFunctionOpenDayDescription = "Card terminal: open accounting period";
        public const string TpaFunctionClosedDayDescription = "Card terminal: close accounting period";
        public const string TPA_MENU_OPENMENU = "Opening the card terminal menu...";
        public const string TPA_MENU_OPENINGDAY = "Opening the accounting period...";
        public const string TPA_MENU_CLOSING_DAY = "Closing the accounting period...";

        public const string UPDATE_CONFIG = "Update configuration pack";
        public const string TestSoFunction = "Operating system test";
        public const string UPGRADE_TO_NET48_NECESSARY = "An upgrade to .NET Framework 4.8 is necessary";

        // Captions of the view-model screens (notifications, item descriptions, password change).
        public const string Notifications = "Notifications";
        public const string Title = "Title";
        public const string DESCRIPTION = "Description";
        public const string TIME = "Time";
        public const string DONE = "Done";
        public const string OK = "OK";
        public const string PASSWORD = "Password";
        public const string OLD_PASSWORD = "Current password";
        public const string CONFIRM_PASSWORD = "Confirm password";
        // The blind close settings of a cashier (business accounts screen).
        public const string BLIND_CLOSE_ACTIVE = "Blind close";
        public const string BLIND_CLOSE_TRIES_LIMIT = "Attempts allowed";
        public const string BLIND_CLOSE_MARGIN = "Margin allowed";
        public const string BLIND_CLOSE_BLOCK_CASHIER = "Block the cashier after the attempts";
        public const string NO_TRANSLATION_SELECTED = "No translation is selected";
        public const string TRANSLATION_ALREADY_ADDED = "That translation was already added";
    }
}
