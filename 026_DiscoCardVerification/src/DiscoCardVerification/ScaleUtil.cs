using RalnoRa.Utils;

namespace DiscoCardVerification
{
    /// <summary>
    /// The terminal's screen resolution and its measures, which are given for a 1024x768 screen
    /// (the core's ViewUtils holds the size in use).
    /// </summary>
    public static class ScaleUtil
    {
        public static int ResolutionWidth => ViewUtils.ScreenWidth;

        public static int ResolutionHeight => ViewUtils.ScreenHeight;

        /// <summary>The resolution of xd.ini (SCALEWIDTH, SCALEHEIGHT); 0 takes the screen's.</summary>
        public static void scaleInit(int width, int height)
        {
            ViewUtils.ScreenWidth = width > 0 ? width : Gdk.Screen.Default.Width;
            ViewUtils.ScreenHeight = height > 0 ? height : Gdk.Screen.Default.Height;
        }

        public static int scale(int value)
        {
            return ViewUtils.scale(value);
        }

        public static int scaleHeight(int value)
        {
            return ViewUtils.scaleHeight(value);
        }
    }
}
