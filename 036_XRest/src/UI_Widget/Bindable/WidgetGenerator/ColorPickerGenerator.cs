/*
 * Builds a ColorButton bound two ways to a hex colour string in the data context. Incoming strings
 * are parsed into Gdk.Color by ConvertHexToGdkColor. A ColorSet event turns the chosen colour back
 * into "#RRGGBB" via ConvertGdkColorToHex. Unlike the other generators, a wrong settings type
 * raises ArgumentException rather than ArgumentNullException.
 */
using System;
using Gdk;
using Gtk;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator
{
    public class ColorPickerGenerator : BaseWidgetGenerator
    {
        public override Widget Generate(BaseWidgetSettings settings)
        {
            if (!(settings is ColorPickerSettings colorSettings))
            {
                throw new ArgumentException("settings");
            }

            var colorButton = new ColorButton();
            // The converter runs on each model-to-widget update. A malformed string makes that
            // update throw.
            BindingControl.BindWidgetPropertyWithFunc<string, Gdk.Color>(colorButton, "Color", colorSettings.BindHexColorTo, ConvertHexToGdkColor);

            colorButton.ColorSet += (sender, args) =>
            {
                var newColorHex = ConvertGdkColorToHex(colorButton.Color);
                BindingControl.PropagateUiChange(colorSettings.BindHexColorTo, newColorHex); // Propagate the selected color to your data context
            };
            WidgetHandlers.Register(colorButton, "ColorSet", BindingControl);
            return colorButton;
        }

        /// <summary>
        /// Accepts "RRGGBB" with or without a leading "#". Null, empty or whitespace input gives
        /// white. For example, "#1A2B3C" strips to "1A2B3C" and parses to bytes 26, 43 and 60.
        /// </summary>
        private static Gdk.Color ConvertHexToGdkColor(string hex)
        {
            if (string.IsNullOrWhiteSpace(hex))
            {
                return new Gdk.Color(255, 255, 255); // default to white
            }

            // Remove # if present
            if (hex.StartsWith("#"))
            {
                hex = hex.Substring(1);
            }

            // Short forms fail here, for example "#FFF" becomes "FFF" with a length of 3. Non-hex
            // digits pass this check and then make byte.Parse throw FormatException.
            if (hex.Length != 6)
            {
                throw new ArgumentException("Hex color code must be 6 characters long.");
            }

            var r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            var g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            var b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);

            return new Gdk.Color(r, g, b);
        }

        /// <summary>
        /// Gdk.Color channels are 16-bit, so shifting each right by 8 keeps its high byte; a Red of
        /// 0xFFFF becomes "FF". The result is always an upper-case "#" plus six hex digits.
        /// </summary>
        private static string ConvertGdkColorToHex(Gdk.Color color)
        {
            return $"#{color.Red >> 8:X2}{color.Green >> 8:X2}{color.Blue >> 8:X2}";
        }
    }
}
