using System;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Answers whether an advanced option (<see cref="AdvancedFlags"/>) is on. The flags live in the
    /// company configuration (XConfig, "other configurations"); a test or a tool may set
    /// <see cref="FlagsSource"/> to read them from elsewhere.
    /// </summary>
    public static class FlagSettingsManager
    {
        /// <summary>Where the current flags are read from; by default the loaded company configuration.</summary>
        public static Func<AdvancedFlags> FlagsSource { get; set; } = ReadConfiguredFlags;

        private static AdvancedFlags ReadConfiguredFlags()
        {
            return GlobalVars.GlobalXConfigBE?.OtherConfigurations?.AdvancedFlags ?? AdvancedFlags.None;
        }

        /// <summary>True when every bit of <paramref name="flag"/> is set; None is never "set".</summary>
        public static bool HasFlag(AdvancedFlags flag)
        {
            if (flag == AdvancedFlags.None)
                return false;
            AdvancedFlags current = (FlagsSource ?? ReadConfiguredFlags)();
            return (current & flag) == flag;
        }

        /// <summary>Generic form used by some callers; only <see cref="AdvancedFlags"/> is stored.</summary>
        public static bool HasFlag<T>(T flag) where T : struct, Enum
        {
            if (typeof(T) != typeof(AdvancedFlags))
                throw new NotSupportedException("No stored flags of type " + typeof(T).Name);
            return HasFlag((AdvancedFlags)(object)flag);
        }
    }
}
