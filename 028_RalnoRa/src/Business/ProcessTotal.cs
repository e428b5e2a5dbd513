/*
 * Finds the rounding drift between rounding the sum of all line amounts once and adding up each
 * line's rounded amount, for both Total and TotalIncome. It then picks one line to absorb that
 * drift. Callers fill Lines with ProcessLine objects and then call GetCorrectItem. That call
 * recomputes the four cached figures each time and reports the chosen line's Id with corrected
 * two-decimal amounts, leaving every line unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class ProcessTotal
    {
        private decimal _correctTotal = new decimal(0);
        private decimal _diffTotal = new decimal(0);
        private decimal _correctIncome = new decimal(0);
        private decimal _diffIncome = new decimal(0);
        private List<ProcessLine> _lines = new List<ProcessLine>();

        public ProcessTotal()
        {
            _correctTotal = new decimal(0);
            _lines = new List<ProcessLine>();
        }

        public List<ProcessLine> Lines 
        {
            get { return this._lines; }
            set { this._lines = value; }
        }

        public bool GetCorrectItem(out int index, out decimal total, out decimal totalIncome)
        {
            index = -1;
            total = new decimal(0);
            totalIncome = new decimal(0);

            // The sum of raw totals is rounded once to two places, away from zero, and the sum of
            // per-line rounded totals is subtracted to give the drift; e.g. three lines of 0.335
            // round to 0.34 each (1.02), while a parsed sum of 1.005 rounds to 1.01, so the drift
            // is -0.01.
            _correctTotal = Math.Round(StringUtils.StringToDecimal((_lines.Sum(o => o.Total)) + ""), 2, MidpointRounding.AwayFromZero);
            _diffTotal = _correctTotal - _lines.Sum(p => Math.Round(p.Total, 2, MidpointRounding.AwayFromZero));

            _correctIncome = Math.Round(StringUtils.StringToDecimal((_lines.Sum(o => o.TotalIncome)) + ""), 2, MidpointRounding.AwayFromZero);
            _diffIncome = _correctIncome - _lines.Sum(p => Math.Round(p.TotalIncome, 2, MidpointRounding.AwayFromZero));

            bool hasCorrection = false;
            if (Math.Abs(_diffIncome) != 0) {
                hasCorrection = true;
            }
            if (Math.Abs(_diffTotal) != 0) {
                hasCorrection = true;
            }
            // If neither amount has drift, nothing is picked and the out values stay at -1 and
            // zero.
            if(!hasCorrection) {
                return false;
            }

            for (int i = 0; i < _lines.Count; i++)
            {
                // The first line with an absolute Total above 0.02 whose rounded Total and rounded
                // TotalIncome differ takes both drifts; if no line qualifies, the result is false
                // even though drift exists.
                if (Math.Abs(_lines[i].Total) > 0.02M && Math.Round(_lines[i].Total, 2, MidpointRounding.AwayFromZero) != Math.Round(_lines[i].TotalIncome, 2, MidpointRounding.AwayFromZero))
                {
                    index = _lines[i].Id;
                    total = Math.Round(_lines[i].Total, 2, MidpointRounding.AwayFromZero) + _diffTotal;
                    totalIncome = Math.Round(_lines[i].TotalIncome, 2, MidpointRounding.AwayFromZero) + _diffIncome;
                    break;
                }
            }

            // index holds the chosen line's Id, not its list position, so the result is true only
            // when that Id is non-negative.
            return index >= 0;
        }
    }

    public class ProcessLine
    {
        private decimal _total;
        private int _id;
        private decimal _totalIncome;

        public ProcessLine(decimal total, int id, decimal totalIncome)
        {
            this._total = total;
            this._id = id;
            this._totalIncome = totalIncome;
        }

        public decimal Total 
        {
            get { return this._total; }
            set { this._total = value; }
        }

        public decimal TotalIncome
        {
            get { return this._totalIncome; }
            set { this._totalIncome = value; }
        }

        public int Id 
        {
            get { return this._id; }
            set { this._id = value; }
        }
    }
}
