using Gtk;
using Pango;
using RalnoRa.Utils;

namespace SytaRix
{
    /// <summary>The board's label fonts: the sizes of the POS's skins, in the colour the board gives.</summary>
    public static class SkinUtilsUI
    {
        public static class Font
        {
            public enum FontSize
            {
                H1,
                H2,
                H3,
                H4,
                Paragraph1,
                Paragraph2,
                Paragraph3,
                Paragraph4
            }

            /// <summary>Base point sizes of FontSize, for a 768-high screen.</summary>
            private static readonly int[] Sizes = { 17, 15, 12, 11, 10, 8, 7, 6 };

            public static void SetLabelFont(Label label, bool bold, FontSize fontSize, Gdk.Color color)
            {
                label.ModifyFont(FontDescription.FromString("Sans" + (bold ? " Bold " : " ") + ViewUtils.scaleHeight(Sizes[(int)fontSize])));
                label.ModifyFg(StateType.Normal, color);
            }
        }
    }
}
