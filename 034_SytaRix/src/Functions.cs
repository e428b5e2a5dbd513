namespace SytaRix.Functions
{
    /// <summary>The board's log (and the other helpers of the Gtk# programs) under its own namespace.</summary>
    public class Functions : RalnoRa.Utils.Functions
    {
    }

    /// <summary>The board's texts in the language of the program.</summary>
    public static class Lang
    {
        public static string Translate(int phrase)
        {
            return RalnoRa.Utils.Functions.Lang.Translate(phrase);
        }
    }
}
