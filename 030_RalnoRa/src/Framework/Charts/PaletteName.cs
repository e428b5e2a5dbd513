/*
 * Nine named colour palettes available to the chart framework.
 */
namespace RalnoRa.Framework.Charts
{
    public enum PaletteName
    {
        Chameleon,
        DXCharts,
        InAFog,
        NatureColors,
        NorthernLights,
        Office,
        PastelKit,
        TerracottaPie,
        TheTrees
    }
}
