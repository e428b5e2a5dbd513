using System;
using System.Globalization;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// Numbers MB references locally: the nine digits are the sub-entity (3), a running number (4)
    /// and two check digits over entity, those seven digits and the amount in cents (MOD 97).
    /// </summary>
    public class MBReferenceGenerator
    {
        private readonly MBReferenceProvider _provider;

        public MBReferenceGenerator(DbUniversal context)
        {
            _provider = new MBReferenceProvider(context);
        }

        public static MBReferenceGenerator GetInstance()
        {
            return new MBReferenceGenerator(Db.CurrentDatabase);
        }

        /// <summary>
        /// The reference for this entity, seven-digit partial reference and amount, check digits
        /// added. Entities have five digits, amounts up to 999999.99.
        /// </summary>
        public MBReference Generate(int entity, int partial, decimal amount)
        {
            if (entity < 0 || entity > 99999 || partial < 0 || partial > 9999999 || amount < 0 || amount >= 1000000m)
            {
                throw new ArgumentOutOfRangeException(nameof(amount), "MB reference data out of range");
            }

            string digits = entity.ToString("00000") + partial.ToString("0000000")
                + decimal.ToInt64(Math.Round(amount * 100, 0, MidpointRounding.AwayFromZero)).ToString("00000000", CultureInfo.InvariantCulture);
            int remainder = 0;

            foreach (char digit in digits + "00")
            {
                remainder = (remainder * 10 + (digit - '0')) % 97;
            }

            return new MBReference(entity, partial / 10000, amount)
            {
                Reference = partial * 100 + (98 - remainder)
            };
        }

        /// <summary>
        /// True when the reference is stored already (same hash code when it has one, else same
        /// entity, number and amount); the stored one then replaces it.
        /// </summary>
        public bool Exists(ref MBReference reference)
        {
            MBReference stored = string.IsNullOrEmpty(reference.HashCode)
                ? _provider.Find(reference.Entity, reference.Reference, reference.Amount)
                : _provider.FindByHashCode(reference.HashCode);

            if (stored == null)
            {
                return false;
            }

            reference = stored;
            return true;
        }

        /// <summary>
        /// Numbers the reference under the sub-entity with the next free running number. With
        /// checkExisting, a reference already stored for the same request is taken instead.
        /// </summary>
        public void FillGeneratedReference(ref MBReference reference, string subEntity, bool checkExisting, out bool alreadyExists)
        {
            alreadyExists = false;

            if (string.IsNullOrEmpty(reference.HashCode))
            {
                reference.GenerateHashCode();
            }

            if (checkExisting && Exists(ref reference))
            {
                alreadyExists = true;
                return;
            }

            int sub;
            int.TryParse(subEntity, out sub);
            sub = Math.Abs(sub) % 1000;

            int last = _provider.GetLastReference(reference.Entity, sub * 1000000, sub * 1000000 + 999999);
            int running = (last / 100) % 10000 + 1;

            if (running > 9999)
            {
                running = 1;
            }

            MBReference numbered = Generate(reference.Entity, sub * 10000 + running, reference.Amount);
            reference.SubEntity = sub;
            reference.Reference = numbered.Reference;
        }
    }
}
