using System.Text;

namespace RalnoRa.Business.Brazil.Pix
{
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Appends a formatted TLV (Tag-Length-Value) value to the specified <see cref="StringBuilder"/>.
        /// </summary>
        /// <param name="sb">The <see cref="StringBuilder"/> instance to append the formatted value to.</param>
        /// <param name="id">The ID of the TLV value.</param>
        /// <param name="value">The value of the TLV value.</param>
        /// <param name="maxLength">Optional. The maximum length of the value. If the value is longer than this maximum length, it will be truncated. Default is 0.</param>
        /// <returns>The <see cref="StringBuilder"/> instance after the formatted value has been appended.</returns>
        public static StringBuilder AppendFormatTlv(this StringBuilder sb, string id, string value, int maxLength = 0)
        {
            // Null or blank values are skipped whole, tag included, so optional fields leave no
            // empty entry.
            if (string.IsNullOrWhiteSpace(value))
                return sb;
            
            // Cutting to maxLength first keeps the length field in line with the value written.
            var formattedValue = maxLength > 0 && value.Length > maxLength ? value.Substring(0, maxLength) : value;
            // Writes tag, two-digit length, value: tag "59" with "LOJA" gives "5904LOJA".
            sb.Append($"{id}{formattedValue.Length:D2}{formattedValue}");
            return sb;
        }
    }
}
