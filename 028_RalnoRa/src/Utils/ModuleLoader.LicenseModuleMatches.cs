/*
 * Adds private predicates to ModuleLoader. Each one tests whether a license Module's KeyId equals
 * the numeric value of one LicenseModules member, written as a decimal string.
 */
using System;
using RalnoRa.License;

namespace RalnoRa.Utils
{
    public static partial class ModuleLoader
    {
        private static bool Lanronia(Module x)
        {
            // The enum value goes to int and then to text, and string equality is exact and
            // ordinal, so a value of 7 matches KeyId "7" but not "07" or " 7".
            return x.KeyId == Convert.ToInt32(LicenseModules.Lanronia).ToString();
        }

        private static bool LanroniaES(Module x)
        {
            return x.KeyId == Convert.ToInt32(LicenseModules.LanroniaES).ToString();
        }

        private static bool Dalrelin(Module x)
        {
            return x.KeyId == Convert.ToInt32(LicenseModules.Dalrelin).ToString();
        }

        private static bool RenreRen(Module x)
        {
            return x.KeyId == Convert.ToInt32(LicenseModules.RenreRen).ToString();
        }

        private static bool Telsatro(Module x)
        {
            return x.KeyId == Convert.ToInt32(LicenseModules.Telsatro).ToString();
        }

        private static bool Impar(Module x)
        {
            return x.KeyId == Convert.ToInt32(LicenseModules.Impar).ToString();
        }

        private static bool Dropshipping(Module x)
        {
            return x.KeyId == Convert.ToInt32(LicenseModules.Dropshipping).ToString();
        }

        /// <summary>
        /// Tests LicenseModules.TotalMobile even though the method name begins in lowercase.
        /// </summary>
        private static bool totalMobile(Module x)
        {
            return x.KeyId == Convert.ToInt32(LicenseModules.TotalMobile).ToString();

        }

        private static bool Jalnerel(Module x)
        {
            return x.KeyId == Convert.ToInt32(LicenseModules.Jalnerel).ToString();

        }

        private static bool Integration(Module x)
        {
            // Has the same shape as the other predicates, taking a Module and returning bool, so
            // it can be passed wherever such a test is expected.
            return x.KeyId == Convert.ToInt32(LicenseModules.Integration).ToString();
        }

        /// <summary>
        /// Same test as Dalrelin; both predicates match exactly the same entries.
        /// </summary>
        private static bool IsDalrelin(Module x)
        {
            return x.KeyId == Convert.ToInt32(LicenseModules.Dalrelin).ToString();
        }
    }
}
