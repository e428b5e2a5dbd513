/*
 * Static helpers shared across the program. They cover a Portugal-specific check on when ATCUD
 * validation applies, a test that a file can be opened exclusively, diacritic stripping, and
 * permission lookups in the per-user tables held in GlobalVars. They also compute an MD5
 * fingerprint of an object's JSON and map DayOfWeek to WeekDay. The permission checks and getters
 * read the same tables but treat a missing table differently: the checks allow, the getters return
 * None.
 */
using System;
using System.Linq;
using System.Text;
using Npgsql;
using System.Globalization;
using System.Net.Mail;
using System.Security.Cryptography;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static partial class Utils
    {
        /// <summary>
        /// Remove diacritics from string
        /// </summary>
        /// <summary>
        /// Documents need a validated ATCUD in Portugal, except under perpetual licences whose
        /// active protection ended before the ATCUD date (they carry no ATCUD).
        /// </summary>
        public static bool NeedATCUDValidation()
        {
            // Outside Portugal this is always false; inside it, only BusinessModel 0 combined with
            // a protection date before the ATCUD date skips validation.
            return SolroMex.ClientCountryCode == (int)Constant.Country.Portugal
                && !(SolroMex.BusinessModel == 0 && SolroMex.XDActiveProtectionDate < Constant.ATCUD_AP_DATE);
        }

        /// <summary>
        /// True when the file exists and no other process still holds it open for writing.
        /// </summary>
        public static bool IsFileReady(string path)
        {
            try
            {
                if (!System.IO.File.Exists(path)) return false;
                // FileShare.None fails while any other handle is open, giving false through the
                // IOException catch; other exceptions such as UnauthorizedAccessException are not
                // caught.
                using (System.IO.FileStream stream = System.IO.File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
                {
                    // An existing but empty file also counts as not ready.
                    return stream.Length > 0;
                }
            }
            catch (System.IO.IOException)
            {
                return false;
            }
        }

        public static string RemoveDiacritics(this string text)
        {
            // FormD splits a letter such as "é" into "e" plus a combining accent, which is a
            // NonSpacingMark and is dropped; FormC then recomposes the rest, so "ação" becomes
            // "acao". A null text throws.
            var normalizedString = text.Normalize(NormalizationForm.FormD);
            var stringBuilder = new StringBuilder();

            foreach (var c in normalizedString)
            {
                var unicodeCategory = CharUnicodeInfo.GetUnicodeCategory(c);
                if (unicodeCategory != UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(c);
                }
            }

            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Check Permissions in the context of the current user
        /// </summary>
        public static bool UserTaskHasPermission(int resourceId, UserTaskPermission permission)
        {
            // A null or empty table grants everything; once it has entries, a resource missing
            // from it is denied, and HasFlag requires all bits of the requested value.
            if (GlobalVars.GlobalCurrentUserTaskPermissions != null && GlobalVars.GlobalCurrentUserTaskPermissions.Count > 0)
            {
                return GlobalVars.GlobalCurrentUserTaskPermissions.ContainsKey(resourceId) && GlobalVars.GlobalCurrentUserTaskPermissions[resourceId].HasFlag(permission);
            }

            return true;
        }

        /// <summary>
        /// Check Permissions for a certain user
        /// </summary>
        public static bool UserTaskHasPermission(int userId, int resourceId, UserTaskPermission permission)
        {
            // Allowed when the table is null or empty or has no entry for the user; denied only
            // when the user's entry exists and lacks the resource or the flag.
            if (GlobalVars.GlobalUserTaskPermissions != null && GlobalVars.GlobalUserTaskPermissions.Count > 0)
            {
                if (GlobalVars.GlobalUserTaskPermissions.ContainsKey(userId))
                {
                    var userPermissions = GlobalVars.GlobalUserTaskPermissions[userId];
                    return userPermissions.ContainsKey(resourceId) && userPermissions[resourceId].HasFlag(permission);
                }
                else
                    return true;
            }

            return true;
        }

        /// <summary>
        /// Get Permissions in the context of the current user
        /// </summary>
        public static UserTaskPermission GetPermissions(int resourceId)
        {
            // Unlike UserTaskHasPermission, a missing table or resource gives None here, not full
            // access.
            if (GlobalVars.GlobalCurrentUserTaskPermissions != null && GlobalVars.GlobalCurrentUserTaskPermissions.ContainsKey(resourceId))
            {
                return GlobalVars.GlobalCurrentUserTaskPermissions[resourceId];
            }
            return UserTaskPermission.None;
        }

        /// <summary>
        /// Get Permissions for a certain user
        /// </summary>
        public static UserTaskPermission GetPermissions(int userId, int resourceId)
        {
            if (GlobalVars.GlobalUserTaskPermissions != null && GlobalVars.GlobalUserTaskPermissions.ContainsKey(userId))
            {
                var userPermissions = GlobalVars.GlobalUserTaskPermissions[userId];
                if (userPermissions.ContainsKey(resourceId))
                {
                    return userPermissions[resourceId];
                }
                return UserTaskPermission.None;
            }
            return UserTaskPermission.None;
        }

        public static string ComputeHash(object value)
        {
            if (value != null)
            {
                var result = string.Empty;
                try
                {
                    var json = JsonConvert.SerializeObject(value);
                    // MD5 runs over the UTF-16 little-endian bytes of the JSON, so it differs from
                    // hashing the same JSON as UTF-8; each byte becomes two lowercase hex digits,
                    // 32 characters in all.
                    byte[] data = new MD5CryptoServiceProvider().ComputeHash(Encoding.Unicode.GetBytes(json));
                    foreach (var item in data)
                    {
                        result += item.ToString("x2");
                    }
                }
                catch
                {
                }
                // A failure in serialization or hashing is swallowed and yields an empty string;
                // only a null value yields null.
                return result;
            }
            else
                return null;
        }

		public static WeekDay GetWeekDayFromDate(DateTime date)
		{
			switch (date.DayOfWeek)
			{
				case DayOfWeek.Monday:
					return WeekDay.Monday;
				case DayOfWeek.Tuesday:
					return WeekDay.Tuesday;
				case DayOfWeek.Wednesday:
					return WeekDay.Wednesday;
				case DayOfWeek.Thursday:
					return WeekDay.Thursday;
				case DayOfWeek.Friday:
					return WeekDay.Friday;
				case DayOfWeek.Saturday:
					return WeekDay.Saturday;
				// Sunday is the only DayOfWeek value left for the default branch.
				default:
					return WeekDay.Sunday;
				
			}
		}
    }
}
