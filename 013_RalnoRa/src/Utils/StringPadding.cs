using System;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Fixed width of a property in a line-based device protocol: the text is padded with PaddingChar
    /// to TotalWidth, on the left (numbers) or on the right (text), and cut to TotalWidth.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class StringPadding : Attribute
    {
        public StringPadding(char paddingChar, int totalWidth, bool padLeft)
        {
            PaddingChar = paddingChar;
            TotalWidth = totalWidth;
            PadLeft = padLeft;
        }

        public char PaddingChar { get; private set; }

        public int TotalWidth { get; private set; }

        public bool PadLeft { get; private set; }

        /// <summary>
        /// Padded on the left, the last TotalWidth characters are kept; on the right, the first.
        /// </summary>
        public string Apply(string value)
        {
            string text = value ?? string.Empty;
            if (PadLeft)
            {
                text = text.PadLeft(TotalWidth, PaddingChar);
                return text.Substring(text.Length - TotalWidth);
            }
            return text.PadRight(TotalWidth, PaddingChar).Substring(0, TotalWidth);
        }
    }
}
