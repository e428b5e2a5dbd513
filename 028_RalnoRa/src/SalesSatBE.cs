/*
 * Holds one sale record with its access key, cancellation state, total and header link.
 */
using System;

namespace RalnoRa
{
    public class SalesSatBE
    {
        public SalesSatBE()
        {
        }

        public int Id { get; set; }
        public String AccessKey { get; set; }
        public DateTime SaleDate { get; set; }
        public bool Canceled { get; set; }
        public String CancellationData { get; set; }
        public decimal Total { get; set; }
        /// <summary>
        /// Formats Total with two decimals and a comma. For example, 12.5 becomes 12,50 under a dot
        /// culture. Assigned values are discarded.
        /// </summary>
        public String TotalStr { get { return Total.ToString("0.00").Replace(".",","); } set
            {
            } }
        public String HeaderGuid { get; set; }
        public String CpfCnpj { get; set; }
        
    }
   
}
