/*
 * Plain pair of a points amount and its value, with a copy method.
 */
namespace RalnoRa.Entities
{
    public class PointsConfigDiscount
    {
        public PointsConfigDiscount()
        {

        }

        public decimal Points
        {
            get;
            set;
        }

        public decimal Value
        {
            get;
            set;
        }

        /// <summary>
        /// MemberwiseClone copies both decimals, so the clone changes independently of this
        /// instance.
        /// </summary>
        public PointsConfigDiscount Clone()
        {
            return (PointsConfigDiscount)this.MemberwiseClone();
        }
    }
}
