namespace RalnoRa.License
{
    /// <summary>
    /// A product is a program in one line; the licence carries its number. Null (0) is none.
    /// </summary>
    public enum XDProducts
    {
        Null = 0,
        ANNUAL,
        ANNUALBASIC,
        ANNUALENTERPRISE,
        ANNUALFREE,
        ANNUALPROFESSIONAL,
        ANNUALSVC,
        DEVELOPER,
        DRIVER,
        ENTERPRISE,
        EVAL,
        EVALPROFESSIONAL,
        FREE,
        GCCustom,
        GCDesktop,
        GCDesktopBasic,
        GCDesktopClientOnly,
        GCMobile,
        GCMobileBasic,
        GCTablet,
        GCWeb,
        GCWebBasic,
        GCWebMV,
        LITESOLUTION,
        MONTHLY,
        MONTHLYBASIC,
        MONTHLYENTERPRISE,
        MONTHLYPROFESSIONAL,
        PROFESSIONAL,
        RESELLER,
        STANDARD,
        START,
        XDHOTWEB,
        XDRESTS,
        XDRESTT,
        XDSPA
    }
}
