using RalnoRa.License;

namespace RalnoRa.Business
{
    /// <summary>
    /// Licence program lines the device rules name (values of XDProgLine). XDPDOS, the line on
    /// which the cash machine only starts when allowed, has no licence line of its own here, so it
    /// takes a value no licence holds.
    /// </summary>
    public static class ProgramLine
    {
        public const XDProgLine XDPDOS = (XDProgLine)(-1);
    }
}
