using System.Text.RegularExpressions;

namespace RalnoRa.Entities.Brazil.Pix
{
    /// <summary>
    /// The receiver's Pix key and its kind.
    /// </summary>
    public class PixKey
    {
        public PixKeyType Type { get; set; }
        public string Key { get; set; }

        public PixKey()
        {
        }

        public PixKey(PixKeyType type, string key)
        {
            Type = type;
            Key = key?.Trim();
        }

        /// <summary>
        /// Checks the key against the format of its kind: CPF 11 digits, CNPJ 14 digits, an e-mail
        /// address, a phone as +55 and 10 or 11 digits, or a random key (UUID).
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrWhiteSpace(Key))
                return false;

            switch (Type)
            {
                case PixKeyType.Cpf:
                    return Regex.IsMatch(Key, @"^\d{11}$");
                case PixKeyType.Cnpj:
                    return Regex.IsMatch(Key, @"^\d{14}$");
                case PixKeyType.Email:
                    return Key.Length <= 77 && Regex.IsMatch(Key, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
                case PixKeyType.Phone:
                    return Regex.IsMatch(Key, @"^\+55\d{10,11}$");
                default:
                    return Regex.IsMatch(Key, @"^[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}$");
            }
        }
    }
}
