/*
 * Computes loyalty points for a document from the detail lines whose item group appears in
 * SearchPool. GetParams hands SearchPool out as Params[0], and CalculatePointsFor reads the pool
 * from there, so Params[0] must be a List<ItemGroupBE>. The result is kept in TotalPoints and read
 * back by GetPoints. FormulaBase A multiplies the chosen detail field by PointsBase, and any other
 * formula divides the field by EachY first. GetExpression returns the fixed text "PreCompiled"
 * rather than code text.
 */
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class DefaultDetailsWithFamilySearchCriteria : IDocumentToPointsAdapter, IPointsCriteria
    {

        public DefaultDetailsWithFamilySearchCriteria()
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

        public List<ItemGroupBE> SearchPool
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
            // Reset first, so a call for another document does not add to the previous result.
            TotalPoints = 0;
            // Example for formula A with DetailField Quantity and PointsBase 2: matching lines of
            // quantity 3 and 4 give 14. A group listed twice in the pool counts its lines twice,
            // and a DetailField outside the five cases adds nothing.
            if (FormulaBase == FormulaBaseEnum.A)
            {
                foreach (ItemGroupBE grp in (Params[0] as List<ItemGroupBE>))
                {
                    foreach (SalesDocumentDetail detail in Document.Details)
                    {
                        if (grp.Id == detail.ItemGroup.Id)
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
                // With EachY of 0 or below nothing is added and TotalPoints stays 0, which also
                // keeps the division from running on zero. Example: NetAmount 25, EachY 10 and
                // PointsBase 2 give (25 / 10) * 2 = 5. Decimal division keeps the fraction, so 25
                // is not rounded down to 20 first.
                if (EachY > 0)
                {
                    foreach (ItemGroupBE grp in (Params[0] as List<ItemGroupBE>))
                    {
                        foreach (SalesDocumentDetail detail in Document.Details)
                        {
                            if (grp.Id == detail.ItemGroup.Id)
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
        /// Returns whatever the last CalculatePointsFor left, or 0 before any call.
        /// </summary>
        public decimal GetPoints()
        {
            return this.TotalPoints;
        }
    }
}
