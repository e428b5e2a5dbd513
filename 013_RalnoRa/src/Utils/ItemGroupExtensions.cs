/*
 * Turns an item group's full path into a URL-style slug. It lowercases the path and strips
 * diacritics, turns disallowed characters into spaces, collapses the spaces into single dashes and
 * trims. For example, "Shoes & Boots/Men" becomes "shoes-boots-men".
 */
using System;
using System.Text.RegularExpressions;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static class ItemGroupExtensions
    {
        public static String GenerateSlug(this ItemGroupBE itemGroup)
        {
            String str = Utils.RemoveDiacritics(itemGroup.FullPath.ToLowerInvariant());

            const String allowed = "[^a-z0-9\\s-]";
            const String multiSpaces = "\\s+";
            const String space = "\\s";
            const String multiDashes = "-+";
            const char dash = '-';
            // Each regex call gets a 100 ms limit; exceeding it throws RegexMatchTimeoutException.
            const Int32 timeout = 100;

            str = Regex.Replace(str, allowed, " ", RegexOptions.None, TimeSpan.FromMilliseconds(timeout));

            str = Regex.Replace(str, multiSpaces, " ", RegexOptions.None, TimeSpan.FromMilliseconds(timeout)).Trim();

            str = Regex.Replace(str, space, dash.ToString(), RegexOptions.None, TimeSpan.FromMilliseconds(timeout));

            str = Regex.Replace(str, multiDashes, dash.ToString(), RegexOptions.None, TimeSpan.FromMilliseconds(timeout)).Trim(dash);

            return str;
        }
    }
}
