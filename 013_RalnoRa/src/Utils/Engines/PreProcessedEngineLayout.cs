using System.Text.RegularExpressions;

namespace RalnoRa.Utils.Engines
{
    /// <summary>
    /// A layout's texts with the variable tags found in them, ready to be filled for each object.
    /// </summary>
    public class PreProcessedEngineLayout
    {
        public string Subject { get; set; }

        public string Content { get; set; }

        public bool HtmlContent { get; set; }

        public MatchCollection ContentVars { get; set; }

        public MatchCollection SubjectVars { get; set; }
    }
}
