/*
 * Converts a Pango font description into a System.Drawing.Font in points. Any exception during
 * conversion falls back to a 10-point regular Sans font.
 */
namespace XRest.Util
{
    public static class FontConversionUtil
    {
        public static System.Drawing.Font GetSystemFontFromPangoDescription(Pango.FontDescription font)
        {

            try
            {
                System.Drawing.FontStyle style = GetSystemFontStyleFromFontDescription(font);

                // Pango sizes are scaled integers, so dividing by PangoScale gives points,
                // truncated to an int. For example, 10240 divided by a scale of 1024 gives 10.
                return new System.Drawing.Font(font.Family,
                                               (int)(font.Size / Pango.Scale.PangoScale),
                                               style,
                                               System.Drawing.GraphicsUnit.Point);
            }
            catch
            {
                return new System.Drawing.Font("Sans",
                                               10,
                                               System.Drawing.FontStyle.Regular,
                                               System.Drawing.GraphicsUnit.Point);
            }
        }

        public static System.Drawing.FontStyle GetSystemFontStyleFromFontDescription(Pango.FontDescription fontDescription)
        {

            System.Drawing.FontStyle fontStyle = System.Drawing.FontStyle.Regular;


            // Every weight except exactly Light or Normal becomes Bold, including Medium and any
            // weight lighter than Light.
            if (fontDescription.Weight != Pango.Weight.Light && fontDescription.Weight != Pango.Weight.Normal)
            {
                fontStyle = System.Drawing.FontStyle.Bold;
            }
            else
            {
                fontStyle = System.Drawing.FontStyle.Regular;
            }


            if (fontDescription.Style == Pango.Style.Normal)
            {
                return fontStyle;
            }

            // System.Drawing has no oblique style, so both Oblique and Italic map to Italic on top
            // of the weight-based style.
            if (fontDescription.Style == Pango.Style.Oblique || fontDescription.Style == Pango.Style.Italic)
            {
                fontStyle |= System.Drawing.FontStyle.Italic;
            }


            return fontStyle;
        }
    }
}
