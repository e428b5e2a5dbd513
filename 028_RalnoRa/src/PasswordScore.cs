/*
 * Ranks password strength from Blank (0) to VeryStrong (5), each with a localized display name.
 */
using RalnoRa.Utils;

public enum PasswordScore
{
    [EnumDisplayName(39900)]
    Blank,
    [EnumDisplayName(39901)]
    VeryWeak,
    [EnumDisplayName(39902)]
    Weak,
    [EnumDisplayName(39903)]
    Medium,
    [EnumDisplayName(39904)]
    Strong,
    [EnumDisplayName(39905)]
    VeryStrong
}
