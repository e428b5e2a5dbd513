namespace RalnoRa.License
{
    /// <summary>
    /// The line of a program (edition). XDExpired is the line SolroMex switches to when the
    /// active protection has run out; it is 999999999, the number the module loader and the
    /// sales checks test for.
    /// </summary>
    public enum XDProgLine
    {
        Null = 0,
        Empresarial,
        BasicSolution,
        FreeVersion,
        KIOSK_WITHOUT_PRODUCTION,
        START,
        Small,
        StartShop,
        Basic,
        CLOUD,
        Enterprise,
        LC,
        Pro,
        PRO_LIC,
        RestaurantLine,
        Restrauration_Profissionais,
        Startup,
        Vehicles,
        XDStartupBasic,
        Comercial,
        XDPalanca,
        EssentialSubscription,
        // The back office's own line (its service and contracts tab is shown for it).
        XDGC,
        // The program lines of the automotive edition, for which the back office offers its auto data.
        AP,
        AG,
        AV,
        // The Work line: its licences are not subscriptions for the series communication.
        Work,
        // The Palanca line, as the back office's start page names it (its Angolan start page).
        Office = XDPalanca,
        XDExpired = 999999999
    }
}
