/*
 * Lists six chart diagram kinds; each carries a display-name attribute whose text is exactly the
 * member's own name.
 */
using RalnoRa.Utils;

namespace RalnoRa.Framework.Charts
{
    public enum DiagramType
    {
        [EnumDisplayName("SimpleDiagram2D")]SimpleDiagram2D,
        [EnumDisplayName("XYDiagram2D")]XYDiagram2D,
        [EnumDisplayName("RadarDiagram2D")]RadarDiagram2D,
        [EnumDisplayName("PolarDiagram2D")]PolarDiagram2D,
        [EnumDisplayName("SimpleDiagram3D")]SimpleDiagram3D,
        [EnumDisplayName("XYDiagram3D")]XYDiagram3D
    }
}
