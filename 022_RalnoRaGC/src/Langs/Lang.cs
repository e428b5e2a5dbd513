using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Langs
{
    /// <summary>
    /// The few texts the payment screens name by key (Langs.Lang.X), in the program's language
    /// table when it holds them, else as written here.
    /// </summary>
    public static class Lang
    {
        public static string Cancel => Language.Translate("Cancelar");

        public static string CancelDocument => Language.Translate("Pretende cancelar o pagamento?");

        public static string NumberOfDays => Language.Translate("Número de dias");

        public static string DayOfRegistered => Language.Translate("Dia do registo");
    }
}
