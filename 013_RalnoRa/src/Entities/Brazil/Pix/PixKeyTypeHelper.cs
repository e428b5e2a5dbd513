using System;
using System.Linq;

namespace RalnoRa.Entities.Brazil.Pix
{
    public static class PixKeyTypeHelper
    {
        /// <summary>
        /// Display names of the key kinds, indexed by PixKeyType value.
        /// </summary>
        public static string[] GetPixTypeNames()
        {
            return Enum.GetValues(typeof(PixKeyType)).Cast<PixKeyType>().Select(GetName).ToArray();
        }

        public static string GetName(PixKeyType type)
        {
            switch (type)
            {
                case PixKeyType.Cpf: return "CPF";
                case PixKeyType.Cnpj: return "CNPJ";
                case PixKeyType.Email: return "E-mail";
                case PixKeyType.Phone: return "Telefone";
                default: return "Chave aleatória";
            }
        }
    }
}
