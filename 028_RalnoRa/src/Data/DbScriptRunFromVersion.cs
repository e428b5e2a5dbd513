/*
 * Names the versions from which a database update script runs. Each is paired with an int, and the
 * ints rise in the order the names are listed.
 */
namespace RalnoRa.Data
{
    #region Database Update Run From version
    public enum DbScriptRunFromVersion
    {
        Version201735 = 2244,
        Version201739 = 2249,
        Version201742 = 2252,
        Version201743 = 2253,
        Version201744 = 2254,
        Version201746 = 2256,
        Version201747 = 2257,
        Version201748 = 2258,
        Version201749 = 2259,
        Version201750 = 2260,
        Version201751 = 2261,
        Version201752 = 2262,
        Version201757 = 2267,
        Version201758 = 2268,
        Version201759 = 2269,
        Version201760 = 2270,
        Version201761 = 2271,
        Version201762 = 2272,
        Version201763 = 2273,
        /// <summary>
        /// Sits between Version201763 and Version201764 with its own value, 2274, one above 2273.
        /// </summary>
        Version201763B = 2274,
        Version201764 = 2275,
        Version201765 = 2276,
        Version201766 = 2277,
        Version201767 = 2278,
        Version201801 = 2279,
        Version201802 = 2280,
        Version201803 = 2281,
        Version201804 = 2282,
        Version201805 = 2283,
        Version201806 = 2284,
        Version201807 = 2285,
        Version201808 = 2286,
        Version201809 = 2287,
        Version201810 = 2288,
        Version201811 = 2289,
        Version201812 = 2290,
        Version201813 = 2291,
        Version201814 = 2292,
        Version201815 = 2293,
        Version201816 = 2294,

        /// <summary>
        /// At 99999 it is above every other value, so a greater-than comparison with any listed
        /// version holds for it.
        /// </summary>
        AllVersions = 99999
    }
    #endregion

}
