/*
 * Event data for creating a print layout: its name, project type, layout type and a Handled flag.
 */
using System;
using RalnoRa.Utils.Printing;


namespace RalnoRa.GC.Core.ViewModel
{
    public class NewPrintLayoutEventArgs : EventArgs
    {
        public string Name { get; set; }
        public LayoutProjectType ProjectType { get; set; }
        public LayoutTypes LayoutType { get; set; }
        public bool Handled { get; set; }

    }
}
