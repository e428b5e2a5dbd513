/*
 * Computes loyalty points for a document from the detail lines whose ItemKeyId matches the KeyId
 * of an item in SearchPool. GetParams places SearchPool in Params[0], and CalculatePointsFor reads
 * the item list from that slot, so Params[0] must be a List<ItemBE>. FormulaBase A multiplies the
 * chosen detail field by PointsBase, and any other formula divides the field by EachY first. The
 * sum stays in TotalPoints until GetPoints reads it. GetExpression returns the fixed text
 * "PreCompiled" rather than code text.
 */
using System.Collections.Generic;
using RalnoRa.Utils;
using RalnoRa.Business;

namespace RalnoRa.Entities
{
    public class DefaultDetailsWithItemSearchCriteria : IDocumentToPointsAdapter, IPointsCriteria
    {
        public DefaultDetailsWithItemSearchCriteria()
        {

        }

        public decimal PointsBase
        {
            get;
            set;
        }

        public decimal EachY
        {
            get;
            set;
        }

        public decimal TotalPoints
        {
            get;
            set;
        }

        public FormulaBaseEnum FormulaBase
        {
            get;
            set;
        }

        public DetailFieldsEnum DetailField
        {
            get;
            set;
        }

        public SearchTypeEnum SearchType
        {
            get;
            set;
        }

        public List<ItemBE> SearchPool
        {
            get;
            set;
        }

        public string GetExpression()
        {
            return "PreCompiled";
        }

        public object[] GetParams()
        {
            object[] retn = new object[1];
            retn[0] = SearchPool;
            return retn;
        }

        public void CalculatePointsFor(ItemTransactionDocument Document, object[] Params)
        {
            // Cleared on each call, so results from earlier documents are never carried over.
            TotalPoints = 0;
            // Example for formula A with DetailField TaxIncludedAmount and PointsBase 0.1:
            // matching lines of 40 and 60 give 10. An item present twice in the pool counts its
            // lines twice, and a DetailField outside the five cases contributes nothing.
            if (FormulaBase == FormulaBaseEnum.A)
            {
                foreach (ItemBE item in (Params[0] as List<ItemBE>))
                {
                    foreach (SalesDocumentDetail detail in Document.Details)
                    {
                        if (item.KeyId == detail.ItemKeyId)
                        {
                            switch (DetailField)
                            {
                                case DetailFieldsEnum.NetAmount:
                                    TotalPoints += detail.TotalNetAmount * PointsBase;
                                    break;
                                case DetailFieldsEnum.NetPrice:
                                    TotalPoints += detail.Price.NetPrice * PointsBase;
                                    break;
                                case DetailFieldsEnum.Quantity:
                                    TotalPoints += detail.Quantity * PointsBase;
                                    break;
                                case DetailFieldsEnum.TaxIncludedAmount:
                                    TotalPoints += detail.TotalAmount * PointsBase;
                                    break;
                                case DetailFieldsEnum.TaxIncludedPrice:
                                    TotalPoints += detail.Price.TaxIncludedPrice * PointsBase;
                                    break;
                            }
                        }
                    }
                }
            }
            else
            {
                // An EachY of 0 or below skips the whole calculation, leaving 0 and avoiding
                // division by zero. Example: Quantity 7, EachY 2 and PointsBase 1 give 3.5,
                // because decimal division is not truncated.
                if (EachY > 0)
                {
                    foreach (ItemBE item in (Params[0] as List<ItemBE>))
                    {
                        foreach (SalesDocumentDetail detail in Document.Details)
                        {
                            if (item.KeyId == detail.ItemKeyId)
                            {
                                switch (DetailField)
                                {
                                    case DetailFieldsEnum.NetAmount:
                                        TotalPoints += (detail.TotalNetAmount / EachY) * PointsBase;
                                        break;
                                    case DetailFieldsEnum.NetPrice:
                                        TotalPoints += (detail.Price.NetPrice / EachY) * PointsBase;
                                        break;
                                    case DetailFieldsEnum.Quantity:
                                        TotalPoints += (detail.Quantity / EachY) * PointsBase;
                                        break;
                                    case DetailFieldsEnum.TaxIncludedAmount:
                                        TotalPoints += (detail.TotalAmount / EachY) * PointsBase;
                                        break;
                                    case DetailFieldsEnum.TaxIncludedPrice:
                                        TotalPoints += (detail.Price.TaxIncludedPrice / EachY) * PointsBase;
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the value left by the last CalculatePointsFor, or 0 if it was never called.
        /// </summary>
        public decimal GetPoints()
        {
            return this.TotalPoints;
        }
    }
}
