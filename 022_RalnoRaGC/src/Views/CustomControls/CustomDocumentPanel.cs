/*
 * Creates a document panel fixed in place, with every close, move, dock, float, rename and resize
 * action turned off. The constructor picks the panel's name and localized caption. "WelcomePage"
 * and "Dashboard" each get their own fixed caption key. Any other name uses the given caption key,
 * and 0 leaves the caption unset.
 */
using System;
using System.Windows.Media;
using System.Windows;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.PropertyGrid;
using DevExpress.Xpf.Spreadsheet;
using DevExpress.XtraPrinting;
using DevExpress.Xpf.RichEdit;
using DevExpress.XtraSpreadsheet;
using DevExpress.XtraRichEdit.API.Native;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using DevExpress.Xpf.Printing;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Controls;
using RalnoRa.GC.Core.Model;

namespace RalnoRa.GC.Views.CustomControls
{
    public class CustomDocumentPanel : DocumentPanel
    {
        public CustomDocumentPanel(string name, int caption = 0)
        {
           
            switch (name)
            {
                case "WelcomePage":
                    Name = "WelcomePage";
                    Caption = RalnoRa.Utils.Localization.Language.Translate(33094);
                    break;
                case "Dashboard":
                    Name = "Dashboard";
                    Caption = RalnoRa.Utils.Localization.Language.Translate(30021);
                    break;
                default:
                    Name = name;
                    if (caption != 0)
                    {
                        Caption = RalnoRa.Utils.Localization.Language.Translate(caption);
                    }
                    break;
            }

            Background = Brushes.Transparent;
            AllowClose = false;
            AllowContextMenu = false;
            AllowMaximize = false;
            AllowMinimize = false;
            AllowMove = false;
            AllowRename = false;
            AllowRestore = false;
            AllowDock = false;
            AllowDrag = false;
            AllowFloat = false;
        }

    }
}
