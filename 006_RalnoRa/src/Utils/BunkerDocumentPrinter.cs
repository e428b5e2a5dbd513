using System;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;
using RalnoRa.Interfaces;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Prints and exports documents for the document repository (the FTP upload): with the
    /// layout given, or the default layout of the document's type.
    /// </summary>
    public class BunkerDocumentPrinter : IDocumentPrinter
    {
        public void Print(Document doc, Layout layout)
        {
            layout = layout ?? GetDefaultLayout(doc);
            if (layout == null)
                return;
            PrintEngine.Print(doc, layout, new PrintingSetting { PrintMode = PrintingMode.Print });
        }

        /// <summary>Writes the document (as PDF) to destinationFilePath; returns that path, or null when nothing was written.</summary>
        public string Export(Document doc, Layout layout, string destinationFilePath)
        {
            layout = layout ?? GetDefaultLayout(doc);
            if (layout == null)
                return null;
            bool exported = PrintEngine.Export(doc, layout, new PrintingSetting { PrintMode = PrintingMode.Export, LayoutName = destinationFilePath });
            return exported ? destinationFilePath : null;
        }

        /// <summary>The default layout of the document's type (content loaded), or null.</summary>
        private static Layout GetDefaultLayout(Document doc)
        {
            if (doc == null)
                return null;
            var presenter = new LayoutPresenter();
            Layout layout = presenter.GetAll(doc.GetType().GetLayoutPath()).GetDefaultLayout(doc.TypeEntity);
            if (layout == null)
                return null;
            if (layout.Content == null)
                presenter.FillContent(ref layout);
            layout.EntityType ??= doc.GetType();
            return layout;
        }
    }
}
