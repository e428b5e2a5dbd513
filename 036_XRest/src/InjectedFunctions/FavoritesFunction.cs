/*
 * Opens the favourites dialog as a child of the main window, with a translated title, and the
 * dialog is destroyed together with its parent. Its properties always allow loading and execution,
 * and a new properties object is built on each request.
 */
using Gtk;

using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(46106)]
    public class FavoritesFunction : XDFunction
    {
        public FunctionProperties GetFunctionProperties() => new FavoritesProperties();

        public string GetFunctionName() => "FAVORITOS";

        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter) => new FavoriteUI(Language.Translate(43288), functionPanel.mainWindow, DialogFlags.DestroyWithParent);

        private class FavoritesProperties : FunctionProperties
        {
            public override bool CanBeLoaded() => true;

            public override bool CanExecute() => true;

            public override string UnableToExecuteMessage => "";
        }
    }
}
