/*
 * Carries one kitchen weight record as plain auto-properties, plus two read-only text properties
 * for display.
 */
using System;
using System.Linq;

namespace RalnoRa.Entities
{
    public class KitchenWeightBE
    {
        public KitchenWeightBE()
            : base()
        { }

        public Int32 EmployeeId { get; set; }

        public Guid BodyGuid { get; set; }

        public int BoardNumber { get; set; }

        public decimal Quantity { get; set; }

        public string ItemDescription { get; set; }

        public int ItemGroupId { get; set; }

        public string QuantityHolder
        {
            get
            {
                // The "0.000" format always gives three decimals, so 1.5 becomes "1.500", written
                // with the current culture's separator.
                return Quantity.ToString("0.000");
            }
        }

        public string EmployeeDescriptionHolder
        {
            get
            {
                // Searches the global employee list on every read. A match gives "Id - Name", such
                // as "7 - " followed by the name; with no match the result is the bare id, "7".
                UserBE dummyUser = RalnoRa.Utils.GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == EmployeeId);
                if (dummyUser != null)
                    return string.Format("{0} - {1}", dummyUser.Id, dummyUser.Name);

                return EmployeeId.ToString();
            }
        }
    }
}
