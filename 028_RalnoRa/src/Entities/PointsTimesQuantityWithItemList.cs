/*
 * Describes a points rule as C# source text. GetExpression builds a loop over the item list passed
 * as Params[0] that adds Value times the quantity of the document's first detail line whenever
 * that line's ItemKeyId matches. GetParams supplies SearchPool as that list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace RalnoRa.Entities
{
    public class PointsTimesQuantityWithItemList : IPointsCriteria
    {
        public PointsTimesQuantityWithItemList()
        {

        }

        public List<ItemBE> SearchPool
        {
            get;
            set;
        }

        public decimal Value
        {
            get;
            set;
        }

        public string GetExpression()
        {
            StringBuilder expression = new StringBuilder();
            expression.AppendLine("foreach(ItemBE item in Params[0] as List<ItemBE>)");
            expression.AppendLine("{");
            expression.AppendLine("     if(Document.Details[0].ItemKeyId == item.KeyId)");
            expression.AppendLine("     {");
            // InvariantCulture plus the m suffix makes a decimal literal whatever the local
            // culture, so a Value of 1.5 becomes 1.5m and never 1,5m. Only Details[0] is compared,
            // so later lines never earn points from this expression.
            expression.AppendLine("         TotalPoints+=" + Value.ToString(CultureInfo.InvariantCulture) + "m*Document.Details[0].Quantity;");
            expression.AppendLine("         Console.WriteLine(\"Criteria Value ( " + Value + " ) Times ( * ) Quantity ( \" + Document.Details[0].Quantity + \" )\");");
            expression.AppendLine("     }");
            expression.AppendLine("}");
            return expression.ToString();
        }

        public object[] GetParams()
        {
            object[] retn = new object[1];
            retn[0] = SearchPool;
            return retn;
        }
    }
}
