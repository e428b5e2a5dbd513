/*
 * Holds one country's name, phone prefix and its ISO 3166 numeric, two-letter and three-letter
 * codes.
 */
namespace RalnoRa.Entities
{
    public class CountryCodes
    {
        public string PhonePrefix { get; set; }

        public int ISO_3166 { get; set; }

        public string ISO_3166_1_ALPHA_2 { get; set; }

        public string ISO_3166_1_ALPHA_3 { get; set; }

        public string Name { get; set; }
    }
}
