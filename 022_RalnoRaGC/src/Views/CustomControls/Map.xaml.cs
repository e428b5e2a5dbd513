/*
 * Derives a map control from the GMap.NET WPF control without adding behavior.
 */
using GMap.NET.WindowsPresentation;

namespace RalnoRa.GC.Views.CustomControls
{
    public class Map : GMapControl
    {

    }
}
