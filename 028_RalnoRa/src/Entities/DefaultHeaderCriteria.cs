/*
 * Computes loyalty points from one header total of a document rather than from its lines.
 * DocumentField picks the net, paid, tax or total amount. FormulaBase A multiplies that amount by
 * PointsBase, and any other formula first divides it by EachY. The result stays in TotalPoints for
 * GetPoints. GetExpression and GetParams both return null, so CalculatePointsFor takes nothing
 * from Params.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Business;

namespace RalnoRa.Entities
{
    public class DefaultHeaderCriteria : IDocumentToPointsAdapter, IPointsCriteria
    {
        public DefaultHeaderCriteria()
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

        public DocumentFieldsEnum DocumentField
        {
            get;
            set;
        }

        public string GetExpression()
        {
            return null;
        }

        public object[] GetParams()
        {
            return null;
        }

        public void CalculatePointsFor(ItemTransactionDocument Document, object[] Params)
        {
            // Each case assigns rather than adds, since only one field is read, and a
            // DocumentField outside the cases leaves 0.
            TotalPoints = 0;
            if (FormulaBase == FormulaBaseEnum.A)
            {
                switch (DocumentField)
                {
                    case DocumentFieldsEnum.NetAmount:
                        TotalPoints = PointsBase * Document.TotalNetAmount;
                        break;
                    case DocumentFieldsEnum.PaidAmount:
                        TotalPoints = PointsBase * Document.PaidAmount;
                        break;
                    case DocumentFieldsEnum.TaxAmount:
                        TotalPoints = PointsBase * Document.TotalTaxAmount;
                        break;
                    case DocumentFieldsEnum.TotalAmount:
                        TotalPoints = PointsBase * Document.TotalAmount;
                        break;
                }
            }
            else
            {
                // An EachY of 0 or below leaves 0 points. Example: TotalAmount 123, EachY 10 and
                // PointsBase 1 give 12.3, because decimal division keeps the fraction.
                if (EachY > 0)
                {
                    switch (DocumentField)
                    {
                        case DocumentFieldsEnum.NetAmount:
                            TotalPoints = PointsBase * (Document.TotalNetAmount / EachY);
                            break;
                        case DocumentFieldsEnum.PaidAmount:
                            TotalPoints = PointsBase * (Document.PaidAmount / EachY);
                            break;
                        case DocumentFieldsEnum.TaxAmount:
                            TotalPoints = PointsBase * (Document.TotalTaxAmount / EachY);
                            break;
                        case DocumentFieldsEnum.TotalAmount:
                            TotalPoints = PointsBase * (Document.TotalAmount / EachY);
                            break;
                    }
                }
            }
        }

        public decimal GetPoints()
        {
            return this.TotalPoints;
        }
    }
}
