// Stand-in for the iTextSharp 5 colour names (BaseColor.BLACK, ...) that the POS (036) writes its PDFs with: the served
// iTextSharp.LGPLv2.Core, which does the work, names the same colours BaseColor.Black, ... Compiled into xd.
namespace iTextSharp.text
{
    public static class BaseColorNames
    {
        extension(BaseColor)
        {
            public static BaseColor BLACK => BaseColor.Black;
            public static BaseColor WHITE => BaseColor.White;
            public static BaseColor DARK_GRAY => BaseColor.DarkGray;
            public static BaseColor LIGHT_GRAY => BaseColor.LightGray;
        }
    }
}
