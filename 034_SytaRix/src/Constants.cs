using RalnoRa.Utils;

namespace SytaRix
{
    /// <summary>
    /// The board's files and its measures, which are given for a 1024x768 screen (the size in use
    /// is the core's ViewUtils screen size, set from the configuration at start).
    /// </summary>
    public static class Constants
    {
        /// <summary>The board's settings, in the working folder.</summary>
        public const string ConfigurationFileUri = "config.xml";

        /// <summary>The tables' state kept between starts when SaveState is on.</summary>
        public const string TempMapUri = "tablesmap.xml";

        /// <summary>A horizontal measure for the screen in use (also as <c>value.scaleBase()</c>).</summary>
        public static int scaleBase(this int value)
        {
            return ViewUtils.scale(value);
        }

        public static int scaleHeight(int value)
        {
            return ViewUtils.scaleHeight(value);
        }
    }
}
