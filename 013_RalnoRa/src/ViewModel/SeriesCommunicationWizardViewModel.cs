using System;
using RalnoRa.Utils;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The series communication wizard (telling the tax authority which series a company uses and
    /// getting their validation codes). Holds the rows the wizard works with: what is done with
    /// each series and which document types of it are communicated.
    /// </summary>
    public class SeriesCommunicationWizardViewModel
    {
        /// <summary>What the wizard does with a series.</summary>
        public enum SerieCommunicationAction
        {
            /// <summary>Communicate the series as it is.</summary>
            Comunicate = 0,
            /// <summary>Communicate it under a new series code.</summary>
            ChangeSerie = 1,
            /// <summary>Close it on a date and open a replacement series.</summary>
            Replace = 2
        }

        /// <summary>One series and what to do with it.</summary>
        public class SerieCommunicationConfig
        {
            public int Serie { get; set; }

            [DisplayNameLocalized("Série")]
            public string SerieDescription { get; set; }

            [DisplayNameLocalized("Acção")]
            public SerieCommunicationAction Action { get; set; } = SerieCommunicationAction.Comunicate;

            /// <summary>The new series code (ChangeSerie, Replace).</summary>
            [DisplayNameLocalized("Nova série")]
            public string NewSerie { get; set; }

            [DisplayNameLocalized("Descrição da nova série")]
            public string NewSerieDescription { get; set; }

            /// <summary>Day the replacement takes effect (Replace).</summary>
            [DisplayNameLocalized("Data de substituição")]
            public DateTime ReplaceDate { get; set; } = DateTime.Today;

            public SerieCommunicationConfig Clone()
            {
                return (SerieCommunicationConfig)MemberwiseClone();
            }
        }

        /// <summary>One document type of a series to communicate, with the tax authority's document nature code.</summary>
        public class DocSerieCommunicationConfig
        {
            public int Doc { get; set; }

            public SerieCommunicationConfig Serie { get; set; }

            /// <summary>Nature code of the document type at the tax authority (FT, FR, NC...).</summary>
            public string Nature { get; set; } = string.Empty;

            /// <summary>The validation code the authority returned; empty until communicated.</summary>
            public string ValidationCode { get; set; } = string.Empty;
        }
    }
}
