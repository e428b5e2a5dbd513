/*
 * Maps a DevExpress theme name to the brush used for icons, with one method for the unfocused icon
 * colour and one for the warning icon colour. Each parameterless overload reads
 * ThemeManager.ActualApplicationThemeName and passes it to the overload that takes a name. Callers
 * can therefore also ask for a theme other than the current one. Names are matched exactly and
 * case-sensitively, and any name not listed falls through to the default branch.
 */
using DevExpress.Xpf.Core;
using System.Windows.Media;

namespace RalnoRa.GC.Utils
{
    public static class ThemeColors
    {
        public static SolidColorBrush UnFocusedIconColor()
        {
            return UnFocusedIconColor(ThemeManager.ActualApplicationThemeName);
        }

        public static SolidColorBrush UnFocusedIconColor(string themeName)
        {
            // A missing theme name gets its own opaque colour, different from the gray used for an
            // unknown name.
            if (themeName == null)
            {
                return new SolidColorBrush(new Color { R = 6, G = 43, B = 99, A = 255 });
            }
            switch (themeName)
            {
                // Brushes members are shared frozen brushes, while the other cases build a new
                // brush on each call.
                case "DXStyle":
                    return Brushes.Gray;
                case "LightGray":
                    return Brushes.White;
                // Several themes share one case when their icons use the same colour.
                case "MetropolisDark":
                case "Office2010Black":
                case "TouchlineDark":
                    return new SolidColorBrush(new Color { R = 220, G = 220, B = 220, A = 255 });
                case "MetropolisLight":
                    return new SolidColorBrush(new Color { R = 55, G = 58, B = 61, A = 255 });
                case "Office2007Black":
                    return new SolidColorBrush(new Color { R = 145, G = 153, B = 164, A = 255 });
                case "Office2007Blue":
                    return new SolidColorBrush(new Color { R = 111, G = 157, B = 217, A = 255 });
                case "Office2007Silver":
                    return new SolidColorBrush(new Color { R = 110, G = 109, B = 143, A = 255 });
                case "Office2010Blue":
                    return new SolidColorBrush(new Color { R = 81, G = 93, B = 122, A = 255 });
                case "Office2010Silver":
                    return new SolidColorBrush(new Color { R = 128, G = 131, B = 143, A = 255 });
                case "Office2013":
                case "Office2013DarkGray":
                case "Office2013LightGray":
                    return new SolidColorBrush(new Color { R = 102, G = 102, B = 102, A = 255 });
                case "Seven":
                    return Brushes.Black;
                case "VS2010":
                    return new SolidColorBrush(new Color { R = 74, G = 86, B = 104, A = 255 });
                default:
                    return Brushes.Gray;
            }
        }

        public static SolidColorBrush WarningIconColor()
        {
            return WarningIconColor(ThemeManager.ActualApplicationThemeName);
        }

        public static SolidColorBrush WarningIconColor(string themeName)
        {
            // Unlike UnFocusedIconColor, there is no separate null check: a null name matches no
            // case and takes the default branch.
            switch (themeName)
            {
                case "LightGray":
                    return Brushes.White;
                case "MetropolisDark":
                case "TouchlineDark":
                    // An alpha of 191 out of 255 makes this white partly transparent on the dark
                    // themes.
                    return new SolidColorBrush(new Color { R = 255, G = 255, B = 255, A = 191 });
                case "MetropolisLight":
                    return new SolidColorBrush(new Color { R = 55, G = 58, B = 61, A = 255 });
                case "Office2010Black":
                    return new SolidColorBrush(new Color { R = 220, G = 220, B = 220, A = 255 });
                case "Office2010Blue":
                    return new SolidColorBrush(new Color { R = 81, G = 93, B = 122, A = 255 });
                case "Office2010Silver":
                    return new SolidColorBrush(new Color { R = 128, G = 131, B = 143, A = 255 });
                case "Office2013":
                case "Office2013DarkGray":
                case "Office2013LightGray":
                    return new SolidColorBrush(new Color { R = 102, G = 102, B = 102, A = 255 });
                default:
                    // Themes with no entry here, including every Office2007 variant, DXStyle,
                    // Seven and VS2010, get this one opaque colour.
                    return new SolidColorBrush(new Color { R = 205, G = 75, B = 0, A = 255 });
            }
        }
    }
}
