using System.Drawing;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The company's details printed on documents (stored in config), with its logo; extra fields
    /// come as custom values.
    /// </summary>
    public class CompanyInfo : ExtendableObject
    {
        public Image Logo { get; set; }

        public CompanyInfo Clone()
        {
            return (CompanyInfo)MemberwiseClone();
        }
    }
}
