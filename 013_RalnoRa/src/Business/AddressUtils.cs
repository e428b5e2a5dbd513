using System.Text;
using RalnoRa.Data;

namespace RalnoRa.Business
{
    /// <summary>Builds the first address line of a document from an entity's street, door number and complement.</summary>
    public static class AddressUtils
    {
        /// <summary>
        /// The street with its number and complement as each country writes them: in Brazil
        /// "Rua X, 123 - Bloco B", elsewhere "Rua X 123, Bloco B". Empty parts are left out; the
        /// context is kept for lookups of country formats stored in the database.
        /// </summary>
        public static string FormatAddress(DbUniversal context, string address, string complement, string portNumber, string country)
        {
            address = (address ?? string.Empty).Trim();
            complement = (complement ?? string.Empty).Trim();
            portNumber = (portNumber ?? string.Empty).Trim();
            bool brazil = string.Equals((country ?? string.Empty).Trim(), "BR", System.StringComparison.OrdinalIgnoreCase);

            var line = new StringBuilder(address);
            if (portNumber.Length > 0 && !address.EndsWith(portNumber))
            {
                if (line.Length > 0)
                    line.Append(brazil ? ", " : " ");
                line.Append(portNumber);
            }
            if (complement.Length > 0)
            {
                if (line.Length > 0)
                    line.Append(brazil ? " - " : ", ");
                line.Append(complement);
            }
            return line.ToString();
        }
    }
}
