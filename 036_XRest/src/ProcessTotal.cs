/*
 * Spreads cent-rounding loss over a set of lines: the rounded sum of all totals is compared with
 * the sum of each total rounded on its own, incomes are compared the same way, and one line is
 * chosen to absorb both differences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Utils;

namespace XRest
{
    public class ProcessTotal
    {
        public List<ProcessLine> Lines { get; set; } = new List<ProcessLine>();

        public bool GetCorrectItem(out int index, out decimal total, out decimal totalIncome)
        {
            index = -1;
            total = 0;
            totalIncome = 0;

            // E.g. totals 0.333, 0.333 and 0.334 sum to 1.000, which rounds to 1.00, while the
            // per-line roundings add to 0.99, so diffTotal is 0.01.
            decimal diffTotal = Math.Round(StringUtils.StringToDecimal(Lines.Sum(o => o.Total)), 2, MidpointRounding.AwayFromZero) - Lines.Sum(p => Math.Round(p.Total, 2, MidpointRounding.AwayFromZero));
            decimal diffTotalIncome = Math.Round(StringUtils.StringToDecimal(Lines.Sum(o => o.TotalIncome)), 2, MidpointRounding.AwayFromZero) - Lines.Sum(p => Math.Round(p.TotalIncome, 2, MidpointRounding.AwayFromZero));


            if (Math.Abs(diffTotalIncome) != 0 || Math.Abs(diffTotal) != 0)
            {
                foreach (var line in Lines)
                {
                    // Only the first line in list order whose total exceeds 0.02 in size and whose
                    // rounded total and rounded income differ takes both differences.
                    if (Math.Abs(line.Total) > 0.02M && Math.Round(line.Total, 2, MidpointRounding.AwayFromZero) != Math.Round(line.TotalIncome, 2, MidpointRounding.AwayFromZero))
                    {
                        index = line.Id;
                        total = Math.Round(line.Total, 2, MidpointRounding.AwayFromZero) + diffTotal;
                        totalIncome = Math.Round(line.TotalIncome, 2, MidpointRounding.AwayFromZero) + diffTotalIncome;
                        break;
                    }
                }

                // index holds the line's Id, not its position in Lines; an empty list gives zero
                // differences and returns false.
                return index >= 0;
            }
            else
                return false;
            
        }
    }
}
