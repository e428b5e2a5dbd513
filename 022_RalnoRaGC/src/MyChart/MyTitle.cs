/*
 * Builds chart titles whose text comes from the localization table: the content string is a
 * numeric key that is converted to an integer and translated. Optional arguments set the
 * horizontal and vertical alignment.
 */
using System;
using System.Windows;
using DevExpress.Xpf.Charts;
using static RalnoRa.Utils.Localization;

namespace MyChart
{
    public class MyTitle : Title
    {
        /// <summary>
        /// content must hold an integer. Convert.ToInt32 throws FormatException for any other text
        /// and OverflowException for a number outside the Int32 range.
        /// </summary>
        public MyTitle(string content) : base()
        {
            this.Content = RalnoRa.Utils.Localization.Language.Translate(Convert.ToInt32(content));
        }

        public MyTitle(string content, HorizontalAlignment hAligment) : base()
        {
            this.Content = RalnoRa.Utils.Localization.Language.Translate(Convert.ToInt32(content));
            this.HorizontalAlignment = hAligment;
        }
        public MyTitle(string content, HorizontalAlignment hAligment, VerticalAlignment vAligment) : base()
        {
            this.Content = RalnoRa.Utils.Localization.Language.Translate(Convert.ToInt32(content));
            this.HorizontalAlignment = hAligment;
            this.VerticalAlignment = vAligment;
        }
    }
}
