/*
 * Opens the Excel document generation view only when the XDGC_XDSpreadSheet license module is
 * active. Otherwise it shows a translated error message and returns null, so callers must handle a
 * null view.
 */
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    [GenerateNavBarFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class ExcelDocumentGenerationViewFactory : ViewFactory
    {
        public ExcelDocumentGenerationViewFactory(IViewManager manager) : base(manager)
        {
        }
        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The license check runs first, so without the module the cast and the view
            // construction never happen.
            if (SolroMex.IsModuleActive(LicenseModules.XDGC_XDSpreadSheet))
            {
                ExcelDocumentGenerationView view = new ExcelDocumentGenerationView((ExcelDocumentGenerationViewModel)ViewModel);
                ViewManager.AppendView(ViewModel, view);
                return view;
            }
            // Two translated texts are shown through an error-style message before returning.
            MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(41021), Language.Translate(38335));
            // Null here means no view was created or appended.
            return null;
        }
    }
}
