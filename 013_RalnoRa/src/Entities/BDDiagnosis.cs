/*
 * Tallies diagnostic findings in two separate categories, collation and engine, each with an
 * occurrence counter and a list of detail strings; the total is recomputed on every read by adding
 * the two counters.
 */
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    public class BDDiagnosis
    {
        private int _occurrencesCollation;
        private int _occurrencesEngine;

        private List<string> _detailsCollation;
        private List<string> _detailsEngine;

        public BDDiagnosis()
        {
            _occurrencesCollation = 0;
            _occurrencesEngine = 0;

            _detailsCollation = new List<string>();
            _detailsEngine = new List<string>();
        }

        /// <summary>
        /// Sums only the counters, not the list lengths, so callers must keep counts and details in
        /// step themselves.
        /// </summary>
        public int NumTotalOccurrences => _occurrencesCollation + _occurrencesEngine;

        public int OccurrencesCollation
        {
            get { return _occurrencesCollation; }
            set { _occurrencesCollation = value; }
        }

        public int OccurrencesEngine
        {
            get { return _occurrencesEngine; }
            set { _occurrencesEngine = value; }
        }

        public List<string> DetailsCollation
        {
            get { return _detailsCollation; }
            set { _detailsCollation = value; }
        }

        public List<string> DetailsEngine
        {
            get { return _detailsEngine; }
            set { _detailsEngine = value; }
        }
    }
}
