using System;
using System.Collections;
using System.Collections.Generic;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Orders text the way people read it: runs of digits compare by their value, the rest by
    /// character, so "C2" comes before "C10" and "10-Ana" after "9-Rui". Null sorts first.
    /// </summary>
    public class AlphanumComparatorFast : IComparer<string>, IComparer
    {
        public int Compare(object x, object y)
        {
            return Compare(x as string ?? x?.ToString(), y as string ?? y?.ToString());
        }

        public int Compare(string x, string y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                bool xDigit = char.IsDigit(x[i]);
                bool yDigit = char.IsDigit(y[j]);

                if (xDigit && yDigit)
                {
                    int xStart = i, yStart = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;

                    string xRun = x.Substring(xStart, i - xStart).TrimStart('0');
                    string yRun = y.Substring(yStart, j - yStart).TrimStart('0');
                    if (xRun.Length != yRun.Length)
                        return xRun.Length.CompareTo(yRun.Length);
                    int byValue = string.CompareOrdinal(xRun, yRun);
                    if (byValue != 0)
                        return byValue;
                    // Equal values: fewer leading zeros first ("1" before "01").
                    int byZeros = (i - xStart).CompareTo(j - yStart);
                    if (byZeros != 0)
                        return byZeros;
                }
                else
                {
                    int byChar = string.Compare(x[i].ToString(), y[j].ToString(), StringComparison.CurrentCulture);
                    if (byChar != 0)
                        return byChar;
                    i++;
                    j++;
                }
            }

            return (x.Length - i).CompareTo(y.Length - j);
        }
    }
}
