/*
 * Holds one order line's values as plain properties, plus a Pizza helper that adjusts a line level
 * by a part count.
 */
using System;

namespace RalnoRa.Entities
{
    public class MobileOrder
    {
        public MobileOrder()
        {
        }

        public string ItemId { get; set; }
        public int ItemType { get; set; }
        public int ParentPosition { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        public string AdditionalInfo { get; set; }
        public string Guid { get; set; }
        public int Employee { get; set; }
        public long Time { get; set; }
        public int LineLevel { get; set; }
        public int Ratio { get; set; }
        public decimal Total { get; set; }
        public decimal LineDiscount { get; set; }

        public static class Pizza
        {
            public static int getType(int linelevel, int numberOfParts)
            {
                // Levels above numberOfParts shift up by 4 minus numberOfParts, and results
                // outside 1 to 7 become 1: (3, 2) gives 5, (6, 3) gives 7, (0, 2) gives 1.
                if (linelevel > numberOfParts)
                {
                    linelevel = linelevel + (4 - numberOfParts);
                }

                if (linelevel < 1 || linelevel > 7)
                {
                    linelevel = 1;
                }
                return linelevel;
            }
        }
    }
}
