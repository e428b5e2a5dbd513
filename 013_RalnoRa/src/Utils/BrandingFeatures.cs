/*
 * Feature codes 0 to 3, held as plain int constants rather than an enum.
 */
namespace RalnoRa.Utils
{
    public static class BrandingFeatures
    {
        public const int SKIPPABLE_LANGUAGE_SETUP = 0;
        public const int SKIPPABLE_LICENSE_SETUP = 1;
        public const int SKIPPABLE_DEMO_SETUP = 2;
        public const int CODE_DEMO_PACKAGE = 3;
    }
}
