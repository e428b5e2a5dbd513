using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// An error the tax authority returned for a line of a communicated document.
    /// </summary>
    public class ATErrorBE
    {
        public string LineNumber { get; set; }
        public string ErrorMessage { get; set; }
    }
}
