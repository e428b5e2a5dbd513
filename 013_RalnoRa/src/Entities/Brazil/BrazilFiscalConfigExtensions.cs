/*
 * Builds the technical-responsible block for an NF-e from the configuration's contact data. When a
 * CSRT exists for the configured UF and environment, it also adds the CSRT identifier and a hash
 * that ties the CSRT to the access key. GetTechResponsible reads the CSRT pair from CsrtByUf and
 * passes the hashing to ComputeHashCsrt.
 */
using RalnoRa.Entities.Brazil.NFe;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using System;
using System.Security.Cryptography;
using System.Text;

namespace RalnoRa.Entities.Brazil
{
    public static class BrazilFiscalConfigExtensions
    {
        public static TInfRespTec GetTechResponsible(this BrazilFiscalConfigBE config, string accessKey, NfeEnvironment environment)
        {
            // Rejected up front, since the access key is part of the hashed input.
            if (String.IsNullOrEmpty(accessKey))
            {
                throw new ArgumentException("A chave de acesso não pode ser nula ou vazia.", nameof(accessKey));
            }

            TInfRespTec techResponsible = new()
            {
                CNPJ = config.TechResponsible.CNPJ,
                xContato = config.TechResponsible.ContactName,
                fone = config.TechResponsible.Phone,
                email = config.TechResponsible.Email
            };

            Tuple<string, string> tupleCsrt = CsrtByUf.GetCsrt(config.UFCode, environment);

            // With no CSRT for this UF and environment, the block goes out with contact data only
            // and no idCSRT or hashCSRT.
            if(tupleCsrt == null)
            {
                return techResponsible;
            }

            (var identifier, var csrtValue) = tupleCsrt;

            string csrt = identifier;
            byte[] hashCsrt = ComputeHashCsrt(csrtValue, accessKey);

            if(hashCsrt == null)
            {
                return techResponsible;
            }

            techResponsible.idCSRT = csrt;
            techResponsible.hashCSRT = hashCsrt;

            return techResponsible;
        }

        /// <summary>
        /// Appends the access key directly after the CSRT value, encodes the result as UTF-8 and
        /// hashes it with SHA-1, giving 20 raw bytes.
        /// </summary>
        private static byte[] ComputeHashCsrt(string csrt, string nfeAccessKey)
        {
            string combined = csrt + nfeAccessKey;

            byte[] byteData = Encoding.UTF8.GetBytes(combined);

            using (SHA1 sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(byteData);
            }
        }
    }
}
