using System;

namespace XRest.Util
{
    /// <summary>
    /// Fills the "[?question]" variables a text keeps after its other variables are filled (the
    /// customer remark templates, EntityObsTemplateManager.GetStringFromTemplate): each question is
    /// asked in turn and the answer takes its place; a question left unanswered leaves nothing.
    /// </summary>
    public static class StringParameters
    {
        public static string BuildText(Gtk.Window parent, string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            int start;
            while ((start = text.IndexOf("[?", StringComparison.Ordinal)) >= 0)
            {
                int end = text.IndexOf(']', start);
                if (end < 0)
                    break;
                string question = text.Substring(start + 2, end - start - 2);
                string answer = new StringParameterUI(parent, question).GetUserValue();
                text = text.Substring(0, start) + answer + text.Substring(end + 1);
            }
            return text;
        }
    }
}
